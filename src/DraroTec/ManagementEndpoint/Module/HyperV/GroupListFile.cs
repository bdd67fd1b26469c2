namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class GroupListFileToken
    {
        /// <summary />
        protected internal static readonly GroupListFileToken reason;
    }

    /// <summary />
    internal sealed class GroupLoaderFileToken
    {
        /// <summary />
        protected internal static readonly GroupLoaderFileToken reason;
    }

    /// <summary />
    internal sealed class GroupSetFileToken
    {
        /// <summary />
        internal static readonly GroupSetFileToken reason;
    }

    /// <summary />
    internal sealed class GroupSiteFileToken
    {
        /// <summary />
        protected internal static readonly GroupSiteFileToken reason;
    }

    /// <summary />
    internal sealed class GroupStackFileToken
    {
        /// <summary />
        internal static readonly GroupStackFileToken reason;
    }

    /// <summary />
    internal sealed class GroupTableFileToken
    {
        /// <summary />
        protected internal static readonly GroupTableFileToken reason;
    }

    /// <summary />
    internal sealed class GroupTreeFileToken
    {
        /// <summary />
        protected internal static readonly GroupTreeFileToken reason;
    }
}
