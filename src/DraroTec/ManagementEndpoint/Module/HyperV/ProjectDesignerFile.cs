namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class ProjectContextFileToken
    {
        /// <summary />
        protected internal static readonly ProjectContextFileToken reason;
    }

    /// <summary />    
    internal sealed class ProjectEditorFileToken
    {
        /// <summary />
        protected internal static readonly ProjectEditorFileToken reason;
    }

    /// <summary />
    internal sealed class ProjectFileToken
    {
        /// <summary />
        protected internal static readonly ProjectFileToken reason;
    }

    /// <summary />
    internal sealed class ProjectHelperFileToken
    {
        /// <summary />
        internal static readonly ProjectHelperFileToken reason;
    }

    /// <summary />
    internal sealed class ProjectResolverFileToken
    {
        /// <summary />
        protected internal static readonly ProjectResolverFileToken reason;
    }
}
