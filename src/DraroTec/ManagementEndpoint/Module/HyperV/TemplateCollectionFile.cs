namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System.Management;

    /// <summary />
    internal sealed class TemplateCollectionFileToken
    {
        /// <summary />
        protected internal static readonly TemplateCollectionFileToken reason;
    }

    /// <summary />
    internal sealed class TemplateContextFileToken
    {
        /// <summary />
        protected internal static readonly TemplateContextFileToken reason;
    }

    /// <summary />
    internal sealed class TemplateEditorFileToken
    {
        /// <summary />
        internal static readonly TemplateEditorFileToken reason;
    }

    /// <summary />
    internal sealed class TemplateInvokerFileToken
    {
        /// <summary />    
        protected internal static readonly TemplateInvokerFileToken reason;
    }

    /// <summary />
    internal sealed class TemplateSerializerFileToken
    {
        /// <summary />    
        protected internal static readonly TemplateSerializerFileToken reason;
    }

    /// <summary />
    internal sealed class TemplateServiceFileToken
    {
        /// <summary />    
        protected internal static readonly TemplateServiceFileToken reason;
    }
}
