namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class PluginCollectionFileToken
    {
        /// <summary />
        protected internal static readonly PluginCollectionFileToken reason;
    }

    /// <summary />
    internal sealed class PluginEventArgsFileToken
    {
        /// <summary />
        protected internal static readonly PluginEventArgsFileToken reason;
    }

    /// <summary />
    internal sealed class PluginFactoryFileToken
    {
        /// <summary />
        protected internal static readonly PluginFactoryFileToken reason;
    }

    /// <summary />
    internal sealed class PluginInvokerFileToken
    {
        /// <summary />
        internal static readonly PluginInvokerFileToken reason;
    }

    /// <summary />
    internal sealed class PluginManagerFileToken
    {
        /// <summary />
        protected internal static readonly PluginManagerFileToken reason;
    }

    /// <summary />
    internal sealed class PluginProviderFileToken
    {
        /// <summary />
        protected internal static readonly PluginProviderFileToken reason;
    }

    /// <summary />
    internal sealed class PluginScopeFileToken
    {
        /// <summary />
        protected internal static readonly PluginScopeFileToken reason;
    }

    /// <summary />
    internal sealed class PluginSettingsFileToken
    {
        /// <summary />
        protected internal static readonly PluginSettingsFileToken reason;
    }

    /// <summary />
    internal sealed class PluginTableFileToken
    {
        /// <summary />
        internal static readonly PluginTableFileToken reason;
    }
}
