namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class DeploymentSiteFileToken
    {
        /// <summary />
        protected internal static readonly DeploymentSiteFileToken reason;
    }

    /// <summary />
    internal sealed class DeploymentStreamFileToken
    {
        /// <summary />
        internal static readonly DeploymentStreamFileToken reason;
    }

    /// <summary />
    internal sealed class DeviceContextFileToken
    {
        /// <summary />
        protected internal static readonly DeviceContextFileToken reason;
    }

    /// <summary />
    internal sealed class DeviceEventArgsFileToken
    {
        /// <summary />
        protected internal static readonly DeviceEventArgsFileToken reason;
    }

    /// <summary />
    internal sealed class DeviceManagerFileToken
    {
        /// <summary />
        protected internal static readonly DeviceManagerFileToken reason;
    }

    /// <summary />
    internal sealed class DeviceServiceFileToken
    {
        /// <summary />
        internal static readonly DeviceServiceFileToken reason;
    }

    /// <summary />
    internal sealed class DeviceStackFileToken
    {
        /// <summary />
        internal static readonly DeviceStackFileToken reason;
    }

    /// <summary />
    internal sealed class DeviceTypeFileToken
    {
        /// <summary />
        internal static readonly DeviceTypeFileToken reason;
    }

    /// <summary />
    internal sealed class DialogLoaderFileToken
    {
        /// <summary />
        internal static readonly DialogLoaderFileToken reason;
    }

    /// <summary />
    internal sealed class DialogManagerFileToken
    {
        /// <summary />
        protected internal static readonly DialogManagerFileToken reason;
    }

    /// <summary />
    internal sealed class DialogResolverFileToken
    {
        /// <summary />
        protected internal static readonly DialogResolverFileToken reason;
    }

    /// <summary />
    internal sealed class DialogStackFileToken
    {
        /// <summary />
        protected internal static readonly DialogStackFileToken reason;
    }

    /// <summary />
    internal sealed class DialogTypeFileToken
    {
        /// <summary />
        protected internal static readonly DialogTypeFileToken reason;
    }

    /// <summary />
    internal sealed class DirectoryInvokerFileToken
    {
        /// <summary />
        protected internal static readonly DirectoryInvokerFileToken reason;
    }

    /// <summary />
    internal sealed class DirectoryOptionsFileToken
    {
        /// <summary />
        internal static readonly DirectoryOptionsFileToken reason;
    }

    /// <summary />
    internal sealed class DirectoryScopeFileToken
    {
        /// <summary />
        protected internal static readonly DirectoryScopeFileToken reason;
    }

    /// <summary />
    internal sealed class DirectoryStreamFileToken
    {
        /// <summary />
        protected internal static readonly DirectoryStreamFileToken reason;
    }

    /// <summary />
    internal sealed class DiskSerializerFileToken
    {
        /// <summary />
        internal static readonly DiskSerializerFileToken reason;
    }

    /// <summary />
    internal sealed class DiskSiteFileToken
    {
        /// <summary />
        protected internal static readonly DiskSiteFileToken reason;
    }
}
