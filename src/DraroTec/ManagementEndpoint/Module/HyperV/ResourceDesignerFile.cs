namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System.Reflection.Emit;
    using System.Resources;

    /// <summary />
    internal sealed class ResourceDesignerFileToken
    {
        /// <summary />    
        internal static readonly ResourceDesignerFileToken reason;
    }

    /// <summary />
    internal sealed class ResourceEditorFileToken
    {
        /// <summary />
        protected internal static readonly ResourceEditorFileToken reason;
    }

    /// <summary />    
    internal sealed class ResourceEventArgsFileToken
    {
        /// <summary />
        protected internal static readonly ResourceEventArgsFileToken reason;
    }

    /// <summary />    
    internal sealed class ResourceFactoryFileToken
    {
        /// <summary />
        protected internal static readonly ResourceFactoryFileToken reason;
    }

    /// <summary />
    internal sealed class ResourceInvokerFileToken
    {
        /// <summary />
        protected internal static readonly ResourceInvokerFileToken reason;
    }

    /// <summary />
    internal sealed class ResourceLoaderFileToken
    {
        /// <summary />
        internal static readonly ResourceLoaderFileToken reason;
    }
}
