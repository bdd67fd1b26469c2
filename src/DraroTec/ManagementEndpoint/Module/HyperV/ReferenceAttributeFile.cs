namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class ReferenceAttributeFileToken
    {
        /// <summary />
        protected internal static readonly ReferenceAttributeFileToken reason;
    }

    /// <summary />
    internal sealed class ReferenceCollectionFileToken
    {
        /// <summary />
        protected internal static readonly ReferenceCollectionFileToken reason;
    }

    /// <summary />
    internal sealed class ReferenceFactoryFileToken
    {
        /// <summary />    
        protected internal static readonly ReferenceFactoryFileToken reason;
    }

    /// <summary />
    internal sealed class ReferenceInfoFileToken
    {
        /// <summary />
        protected internal static readonly ReferenceInfoFileToken reason;
    }

    /// <summary />
    internal sealed class ReferenceScopeFileToken
    {
        /// <summary />
        protected internal static readonly ReferenceScopeFileToken reason;
    }

    /// <summary />
    internal sealed class ReferenceTableFileToken
    {
        /// <summary />    
        protected internal static readonly ReferenceTableFileToken reason;
    }

}
