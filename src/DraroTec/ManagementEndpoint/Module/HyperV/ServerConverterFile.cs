namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />

    /// <summary />
    internal sealed class ServerEventArgsFileToken
    {
        /// <summary />
        internal static readonly ServerEventArgsFileToken reason;
    }

    /// <summary />
    internal sealed class ServerLoaderFileToken
    {
        /// <summary />
        protected internal static readonly ServerLoaderFileToken reason;
    }

    /// <summary />
    internal sealed class ServerQueueFileToken
    {
        /// <summary />
        protected internal static readonly ServerQueueFileToken reason;
    }

    /// <summary />
    internal sealed class ServerStackFileToken
    {
        /// <summary />
        internal static readonly ServerStackFileToken reason;
    }
}
