namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class DockingPaneAttributeFileToken
    {
        /// <summary />
        internal static readonly DockingPaneAttributeFileToken reason;
    }

    /// <summary />
    internal sealed class DockingPaneConverterFileToken
    {
        /// <summary />
        protected internal static readonly DockingPaneConverterFileToken reason;
    }

    /// <summary />
    internal sealed class DockingPaneEditorFileToken
    {
        /// <summary />
        protected internal static readonly DockingPaneEditorFileToken reason;
    }

    /// <summary />
    internal sealed class DockingPaneHelperFileToken
    {
        /// <summary />
        protected internal static readonly DockingPaneHelperFileToken reason;
    }

    /// <summary />
    internal sealed class DockingPaneLayoutFileToken
    {
        /// <summary />
        protected internal static readonly DockingPaneLayoutFileToken reason;
    }

    /// <summary />
    internal sealed class DockingPaneScopeFileToken
    {
        /// <summary />
        protected internal static readonly DockingPaneScopeFileToken reason;
    }

    /// <summary />
    internal sealed class DockingPaneStackFileToken
    {
        /// <summary />
        internal static readonly DockingPaneStackFileToken reason;
    }

    /// <summary />
    internal sealed class DockingPaneStreamFileToken
    {
        /// <summary />
        internal static readonly DockingPaneStreamFileToken reason;
    }

    /// <summary />
    internal sealed class DockingPaneTreeFileToken
    {
        /// <summary />
        internal static readonly DockingPaneTreeFileToken reason;
    }

    /// <summary />
    internal sealed class DomainAttributeFileToken
    {
        /// <summary />
        protected internal static readonly DomainAttributeFileToken reason;
    }

    /// <summary />
    internal sealed class DomainCollectionFileToken
    {
        /// <summary />
        protected internal static readonly DomainCollectionFileToken reason;
    }

    /// <summary />
    internal sealed class DomainEditorFileToken
    {
        /// <summary />
        protected internal static readonly DomainEditorFileToken reason;
    }

    /// <summary />
    internal sealed class DomainInfoFileToken
    {
        /// <summary />
        protected internal static readonly DomainInfoFileToken reason;
    }

    /// <summary />
    internal sealed class DomainManagerFileToken
    {
        /// <summary />
        protected internal static readonly DomainManagerFileToken reason;
    }

    /// <summary />
    internal sealed class DomainServiceFileToken
    {
        /// <summary />
        protected internal static readonly DomainServiceFileToken reason;
    }

    /// <summary />
    internal sealed class DomainSetFileToken
    {
        /// <summary />
        internal static readonly DomainSetFileToken reason;
    }

    /// <summary />
    internal sealed class DriveAttributeFileToken
    {
        /// <summary />
        protected internal static readonly DriveAttributeFileToken reason;
    }

    /// <summary />
    internal sealed class DriveDictionaryFileToken
    {
        /// <summary />
        protected internal static readonly DriveDictionaryFileToken reason;
    }

    /// <summary />    
    internal sealed class DriveFactoryFileToken
    {
        /// <summary />
        protected internal static readonly DriveFactoryFileToken reason;
    }

    /// <summary />    
    internal sealed class DriveOptionsFileToken
    {
        /// <summary />
        internal static readonly DriveOptionsFileToken reason;
    }

    /// <summary />
    internal sealed class DriveResolverFileToken
    {
        /// <summary />
        internal static readonly DriveResolverFileToken reason;
    }

    /// <summary />    
    internal sealed class DriveScopeFileToken
    {
        /// <summary />
        protected internal static readonly DriveScopeFileToken reason;
    }

    /// <summary />
    internal sealed class DriveSerializerFileToken
    {
        /// <summary />
        internal static readonly DriveSerializerFileToken reason;
    }

    /// <summary />
    internal sealed class DriveTableFileToken
    {
        /// <summary />
        internal static readonly DriveTableFileToken reason;
    }
}
