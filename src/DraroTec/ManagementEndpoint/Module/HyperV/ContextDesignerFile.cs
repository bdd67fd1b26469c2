namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class ContextDesignerFileToken
    {
        /// <summary />
        internal static readonly ContextDesignerFileToken reason;
    }

    /// <summary />
    internal sealed class ContextInfoFileToken
    {
        /// <summary />
        internal static readonly ContextInfoFileToken reason;
    }

    /// <summary />
    internal sealed class ContextQueueFileToken
    {
        /// <summary />
        protected internal static readonly ContextQueueFileToken reason;
    }

    /// <summary />
    internal sealed class ContextResolverFileToken
    {
        /// <summary />
        internal static readonly ContextResolverFileToken reason;
    }

    /// <summary />
    internal sealed class ContextStackFileToken
    {
        /// <summary />
        internal static readonly ContextStackFileToken reason;
    }

    /// <summary />
    internal sealed class ContextStreamFileToken
    {
        /// <summary />
        internal static readonly ContextStreamFileToken reason;
    }

    /// <summary />
    internal sealed class ContextTokenFileToken
    {
        /// <summary />
        internal static readonly ContextTokenFileToken reason;
    }

    /// <summary />
    internal sealed class ControlAttributeFileToken
    {
        /// <summary />
        protected internal static readonly ControlAttributeFileToken reason;
    }

    /// <summary />
    internal sealed class ControlSerializerFileToken
    {
        /// <summary />
        protected internal static readonly ControlSerializerFileToken reason;
    }

    /// <summary />    
    internal sealed class DatabaseLoaderFileToken
    {
        /// <summary />
        protected internal static readonly DatabaseLoaderFileToken reason;
    }

    /// <summary />
    internal sealed class DatabaseProviderFileToken
    {
        /// <summary />
        protected internal static readonly DatabaseProviderFileToken reason;
    }

    /// <summary />
    internal sealed class DatabaseSerializerFileToken
    {
        /// <summary />
        protected internal static readonly DatabaseSerializerFileToken reason;
    }

    /// <summary />
    internal sealed class DatabaseTokenFileToken
    {
        /// <summary />
        protected internal static readonly DatabaseTokenFileToken reason;
    }

    /// <summary />
    internal sealed class DeploymentAttributeFileToken
    {
        /// <summary />
        internal static readonly DeploymentAttributeFileToken reason;
    }
}
