namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class OutlineLoaderFileToken
    {
        /// <summary />
        protected internal static readonly OutlineLoaderFileToken reason;
    }

    /// <summary />
    internal sealed class OutlineResolverFileToken
    {
        /// <summary />
        internal static readonly OutlineResolverFileToken reason;
    }

    /// <summary />
    internal sealed class OutlineStreamFileToken
    {
        /// <summary />
        protected internal static readonly OutlineStreamFileToken reason;
    }

    /// <summary />
    internal sealed class OutlineTableFileToken
    {
        /// <summary />
        protected internal static readonly OutlineTableFileToken reason;
    }

    /// <summary />
    internal sealed class OutlineTreeFileToken
    {
        /// <summary />
        protected internal static readonly OutlineTreeFileToken reason;
    }


    /// <summary />
    internal sealed class PackageFileToken
    {
        /// <summary />
        protected internal static readonly PackageFileToken reason;
    }

    /// <summary />
    internal sealed class PackageOptionsFileToken
    {
        /// <summary />
        protected internal static readonly PackageOptionsFileToken reason;
    }

    /// <summary />
    internal sealed class PackageResolverFileToken
    {
        /// <summary />
        internal static readonly PackageResolverFileToken reason;

        /// <summary />
        protected internal static readonly PackageResolverFileToken previousGenerator;
    }

    /// <summary />    
    internal sealed class PackageSettingsFileToken
    {
        /// <summary />
        protected internal static readonly PackageSettingsFileToken reason;
    }

    /// <summary />
    internal sealed class PackageTableFileToken
    {
        /// <summary />
        protected internal static readonly PackageTableFileToken reason;
    }

    /// <summary />
    internal sealed class PackageTokenFileToken
    {
        /// <summary />
        protected internal static readonly PackageTokenFileToken reason;
    }

    /// <summary />
    internal sealed class PageFactoryFileToken
    {
        /// <summary />
        protected internal static readonly PageFactoryFileToken reason;
    }

    /// <summary />
    internal sealed class PageFileToken
    {
        /// <summary />
        protected internal static readonly PageFileToken reason;
    }

    /// <summary />
    internal sealed class PageHelperFileToken
    {
        /// <summary />
        protected internal static readonly PageHelperFileToken reason;
    }

    /// <summary />
    internal sealed class PageInvokerFileToken
    {
        /// <summary />
        internal static readonly PageInvokerFileToken reason;

        /// <summary />
        protected internal static readonly PageInvokerFileToken previousGenerator;
    }

    /// <summary />
    internal sealed class PaneAttributeFileToken
    {
        /// <summary />
        protected internal static readonly PaneAttributeFileToken reason;
    }

    /// <summary />
    internal sealed class PaneCollectionFileToken
    {
        /// <summary />
        protected internal static readonly PaneCollectionFileToken reason;
    }

    /// <summary />    
    internal sealed class PaneEventArgsFileToken
    {
        /// <summary />
        protected internal static readonly PaneEventArgsFileToken reason;
    }

    /// <summary />
    internal sealed class PaneListFileToken
    {
        /// <summary />
        internal static readonly PaneListFileToken reason;
    }

    /// <summary />    
    internal sealed class PaneLoaderFileToken
    {
        /// <summary />
        internal static readonly PaneLoaderFileToken reason;

        /// <summary />
        protected internal static readonly PaneLoaderFileToken previousGenerator;
    }

    /// <summary />
    internal sealed class PaneManagerFileToken
    {
        /// <summary />
        internal static readonly PaneManagerFileToken reason;
    }

    /// <summary />
    internal sealed class PaneServiceFileToken
    {
        /// <summary />
        protected internal static readonly PaneServiceFileToken reason;
    }

    /// <summary />
    internal sealed class PaneStreamFileToken
    {
        /// <summary />
        protected internal static readonly PaneStreamFileToken reason;
    }

    /// <summary />
    internal sealed class PaneTokenFileToken
    {
        /// <summary />    
        protected internal static readonly PaneTokenFileToken reason;
    }

    /// <summary />
    internal sealed class PaneTreeFileToken
    {
        /// <summary />
        internal static readonly PaneTreeFileToken reason;
    }

    /// <summary />
    internal sealed class PartitionContextFileToken
    {
        /// <summary />
        protected internal static readonly PartitionContextFileToken reason;
    }

    /// <summary />
    internal sealed class PartitionDesignerFileToken
    {
        /// <summary />
        protected internal static readonly PartitionDesignerFileToken reason;
    }

    /// <summary />    
    internal sealed class PartitionServiceFileToken
    {
        /// <summary />
        protected internal static readonly PartitionServiceFileToken reason;
    }

    /// <summary />
    internal sealed class PartitionTableFileToken
    {
        /// <summary />
        internal static readonly PartitionTableFileToken reason;
    }

    /// <summary />
    internal sealed class PartitionTypeFileToken
    {
        /// <summary />
        protected internal static readonly PartitionTypeFileToken reason;
    }
}
