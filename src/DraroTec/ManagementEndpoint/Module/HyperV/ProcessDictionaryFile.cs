namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class ProcessDictionaryFileToken
    {
        /// <summary />
        protected internal static readonly ProcessDictionaryFileToken reason;
    }

    /// <summary />
    internal sealed class ProcessManagerFileToken
    {
        /// <summary />
        protected internal static readonly ProcessManagerFileToken reason;
    }

    /// <summary />
    internal sealed class ProcessProviderFileToken
    {
        /// <summary />
        protected internal static readonly ProcessProviderFileToken reason;
    }

    /// <summary />
    internal sealed class ProcessScopeFileToken
    {
        /// <summary />
        protected internal static readonly ProcessScopeFileToken reason;
    }
}
