namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class MemoryCollectionFileToken
    {
        /// <summary />
        protected internal static readonly MemoryCollectionFileToken reason;
    }

    /// <summary />    
    internal sealed class MemoryContextFileToken
    {
        /// <summary />
        protected internal static readonly MemoryContextFileToken reason;
    }

    /// <summary />
    internal sealed class MemoryFactoryFileToken
    {
        /// <summary />
        protected internal static readonly MemoryFactoryFileToken reason;
    }

    /// <summary />
    internal sealed class MemoryListFileToken
    {
        /// <summary />
        protected internal static readonly MemoryListFileToken reason;
    }

    /// <summary />    
    internal sealed class MemorySettingsFileToken
    {
        /// <summary />
        internal static readonly MemorySettingsFileToken reason;
    }
}
