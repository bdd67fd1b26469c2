namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class SelectionConverterFileToken
    {
        /// <summary />
        internal static readonly SelectionConverterFileToken reason;
    }

    /// <summary />
    internal sealed class SelectionTokenFileToken
    {
        /// <summary />
        protected internal static readonly SelectionTokenFileToken reason;
    }
}
