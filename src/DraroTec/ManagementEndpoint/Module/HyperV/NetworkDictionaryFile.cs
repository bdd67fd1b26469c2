namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class NetworkDictionaryFileToken
    {
        /// <summary />
        internal static readonly NetworkDictionaryFileToken reason;
    }

    /// <summary />
    internal sealed class NetworkListFileToken
    {
        /// <summary />
        protected internal static readonly NetworkListFileToken reason;
    }

    /// <summary />
    internal sealed class NetworkProviderFileToken
    {
        /// <summary />
        protected internal static readonly NetworkProviderFileToken reason;
    }

    /// <summary />
    internal sealed class NetworkTokenFileToken
    {
        /// <summary />
        protected internal static readonly NetworkTokenFileToken reason;
    }
}
