namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class PcitureEventArgsFileToken
    {
        /// <summary />
        internal static readonly PcitureEventArgsFileToken reason;
    }

    /// <summary />
    internal sealed class PcitureListFileToken
    {
        /// <summary />
        internal static readonly PcitureListFileToken reason;
    }

    /// <summary />    
    internal sealed class PcitureQueueFileToken
    {
        /// <summary />
        protected internal static readonly PcitureQueueFileToken reason;
    }

    /// <summary />
    internal sealed class PcitureSettingsFileToken
    {
        /// <summary />
        internal static readonly PcitureSettingsFileToken reason;
    }

    /// <summary />
    internal sealed class PcitureTableFileToken
    {
        /// <summary />
        protected internal static readonly PcitureTableFileToken reason;
    }

    /// <summary />
    internal sealed class PcitureTokenFileToken
    {
        /// <summary />
        internal static readonly PcitureTokenFileToken reason;

        /// <summary />
        protected internal static readonly PcitureTokenFileToken previousGenerator;
    }
}
