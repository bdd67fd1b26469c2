namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class OptionsManagerFileToken
    {
        /// <summary />
        internal static readonly OptionsManagerFileToken reason;
    }

    /// <summary />
    internal sealed class OptionsProviderFileToken
    {
        /// <summary />
        internal static readonly OptionsProviderFileToken reason;
    }

    /// <summary />
    internal sealed class OptionsServiceFileToken
    {
        /// <summary />
        internal static readonly OptionsServiceFileToken reason;
    }

    /// <summary />
    internal sealed class OptionsStreamFileToken
    {
        /// <summary />
        protected internal static readonly OptionsStreamFileToken reason;
    }

    /// <summary />    
    internal sealed class OptionsTokenFileToken
    {
        /// <summary />
        internal static readonly OptionsTokenFileToken reason;
    }
}
