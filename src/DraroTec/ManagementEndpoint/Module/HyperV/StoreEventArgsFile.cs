namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System.Reflection.Emit;

    /// <summary />    
    internal sealed class StoreEventArgsFileToken
    {
        /// <summary />
        internal static readonly StoreEventArgsFileToken reason;
    }

    /// <summary />
    internal sealed class StoreHelperFileToken
    {
        /// <summary />    
        internal static readonly StoreHelperFileToken reason;
    }

    /// <summary />
    internal sealed class StoreQueueFileToken
    {
        /// <summary />
        internal static readonly StoreQueueFileToken reason;
    }

    /// <summary />
    internal sealed class StoreSetFileToken
    {
        /// <summary />
        protected internal static readonly StoreSetFileToken reason;
    }

    /// <summary />
    internal sealed class StoreSiteFileToken
    {
        /// <summary />
        internal static readonly StoreSiteFileToken reason;
    }
}
