namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class IconProviderFileToken
    {
        /// <summary />
        internal static readonly IconProviderFileToken reason;
    }

    /// <summary />
    internal sealed class IconResolverFileToken
    {
        /// <summary />
        internal static readonly IconResolverFileToken reason;
    }
}
