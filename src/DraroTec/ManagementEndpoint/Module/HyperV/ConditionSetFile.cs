namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System.Resources;
    using System.Reflection.Emit;

    /// <summary />
    internal sealed class ConditionSetFileToken
    {
        /// <summary />
        protected internal static readonly ConditionSetFileToken reason;
    }

    /// <summary />
    internal sealed class ConditionStackFileToken
    {
        /// <summary />
        protected internal static readonly ConditionStackFileToken reason;
    }

    /// <summary />
    internal sealed class ConditionStreamFileToken
    {
        /// <summary />
        internal static readonly ConditionStreamFileToken reason;
    }

    /// <summary />
    internal sealed class ConditionTableFileToken
    {
        /// <summary />
        internal static readonly ConditionTableFileToken reason;
    }

    /// <summary />
    internal sealed class ConfigContextFileToken
    {
        /// <summary />
        protected internal static readonly ConfigContextFileToken reason;
    }

    /// <summary />
    internal sealed class ConfigLayoutFileToken
    {
        /// <summary />
        internal static readonly ConfigLayoutFileToken reason;
    }

    /// <summary />
    internal sealed class ConfigListFileToken
    {
        /// <summary />
        protected internal static readonly ConfigListFileToken reason;
    }

    /// <summary />
    internal sealed class ConfigResolverFileToken
    {
        /// <summary />
        internal static readonly ConfigResolverFileToken reason;
    }

    /// <summary />
    internal sealed class ConnectionFileToken
    {
        /// <summary />
        internal static readonly ConnectionFileToken reason;
    }

    /// <summary />
    internal sealed class ConnectionLayoutFileToken
    {
        /// <summary />
        internal static readonly ConnectionLayoutFileToken reason;
    }

    /// <summary />
    internal sealed class ConnectionListFileToken
    {
        /// <summary />
        protected internal static readonly ConnectionListFileToken reason;
    }

    /// <summary />
    internal delegate void ConnectionLoaderFileToken(object sender, IconSettingsFileToken e);
}
