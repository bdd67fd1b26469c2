namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class ImageCollectionFileToken
    {
        /// <summary />
        protected internal static readonly ImageCollectionFileToken reason;
    }

    /// <summary />
    internal sealed class ImageDesignerFileToken
    {
        /// <summary />
        protected internal static readonly ImageDesignerFileToken reason;
    }

    /// <summary />
    internal sealed class ImageEventArgsFileToken
    {
        /// <summary />
        internal static readonly ImageEventArgsFileToken reason;
    }

    /// <summary />
    internal sealed class ImageProviderFileToken
    {
        /// <summary />
        protected internal static readonly ImageProviderFileToken reason;
    }

    /// <summary />
    internal sealed class ImageScopeFileToken
    {
        /// <summary />
        internal static readonly ImageScopeFileToken reason;
    }

    /// <summary />
    internal sealed class ImageSetFileToken
    {
        /// <summary />
        protected internal static readonly ImageSetFileToken reason;
    }

    /// <summary />
    internal sealed class ImageTokenFileToken
    {
        /// <summary />
        protected internal static readonly ImageTokenFileToken reason;
    }

    /// <summary />
    internal sealed class ImageTypeFileToken
    {
        /// <summary />
        protected internal static readonly ImageTypeFileToken reason;
    }
}
