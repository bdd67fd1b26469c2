namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class QueueDictionaryFileToken
    {
        /// <summary />
        protected internal static readonly QueueDictionaryFileToken reason;
    }

    /// <summary />
    internal sealed class QueueEventArgsFileToken
    {
        /// <summary />
        internal static readonly QueueEventArgsFileToken reason;
    }

    /// <summary />
    internal sealed class QueueScopeFileToken
    {
        /// <summary />
        protected internal static readonly QueueScopeFileToken reason;
    }

    /// <summary />
    internal sealed class QueueSetFileToken
    {
        /// <summary />
        protected internal static readonly QueueSetFileToken reason;
    }
}
