namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class EmulatorFileToken
    {
        /// <summary />
        internal static readonly EmulatorFileToken reason;
    }

    /// <summary />    
    internal sealed class EmulatorHelperFileToken
    {
        /// <summary />
        internal static readonly EmulatorHelperFileToken reason;
    }

    /// <summary />    
    internal sealed class EmulatorManagerFileToken
    {
        /// <summary />
        protected internal static readonly EmulatorManagerFileToken reason;
    }

    /// <summary />
    internal sealed class EmulatorSettingsFileToken
    {
        /// <summary />
        protected internal static readonly EmulatorSettingsFileToken reason;
    }

    /// <summary />
    internal sealed class FileContextFileToken
    {
        /// <summary />
        internal static readonly FileContextFileToken reason;
    }

    /// <summary />
    internal sealed class FileInfoFileToken
    {
        /// <summary />
        internal static readonly FileInfoFileToken reason;
    }

    /// <summary />
    internal sealed class FileProviderFileToken
    {
        /// <summary />
        protected internal static readonly FileProviderFileToken reason;
    }

    /// <summary />
    internal sealed class FileScopeFileToken
    {
        /// <summary />
        internal static readonly FileScopeFileToken reason;
    }
}
