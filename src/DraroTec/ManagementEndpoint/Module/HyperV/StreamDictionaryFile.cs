namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class StreamDictionaryFileToken
    {
        /// <summary />
        protected internal static readonly StreamDictionaryFileToken reason;
    }

    /// <summary />
    internal sealed class StreamQueueFileToken
    {
        /// <summary />
        protected internal static readonly StreamQueueFileToken reason;
    }

    /// <summary />
    internal sealed class StreamSerializerFileToken
    {
        /// <summary />
        internal static readonly StreamSerializerFileToken reason;
    }

    /// <summary />
    internal sealed class StreamTableFileToken
    {
        /// <summary />
        protected internal static readonly StreamTableFileToken reason;
    }
}
