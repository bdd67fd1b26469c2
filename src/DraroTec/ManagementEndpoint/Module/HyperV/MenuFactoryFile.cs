namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class MenuFactoryFileToken
    {
        /// <summary />
        protected internal static readonly MenuFactoryFileToken reason;
    }

    /// <summary />
    internal sealed class MenuItemAttributeFileToken
    {
        /// <summary />
        protected internal static readonly MenuItemAttributeFileToken reason;
    }

    /// <summary />
    internal sealed class MenuItemEventArgsFileToken
    {
        /// <summary />
        protected internal static readonly MenuItemEventArgsFileToken reason;
    }

    /// <summary />
    internal sealed class MenuItemOptionsFileToken
    {
        /// <summary />
        protected internal static readonly MenuItemOptionsFileToken reason;
    }

    /// <summary />
    internal sealed class MenuItemSetFileToken
    {
        /// <summary />
        protected internal static readonly MenuItemSetFileToken reason;
    }

    /// <summary />
    internal sealed class MenuItemSettingsFileToken
    {
        /// <summary />
        protected internal static readonly MenuItemSettingsFileToken reason;
    }

    /// <summary />
    internal sealed class MenuItemTokenFileToken
    {
        /// <summary />
        protected internal static readonly MenuItemTokenFileToken reason;
    }

    /// <summary />
    internal sealed class MenuItemTreeFileToken
    {
        /// <summary />
        protected internal static readonly MenuItemTreeFileToken reason;
    }

    /// <summary />
    internal sealed class MenuItemTypeFileToken
    {
        /// <summary />
        internal static readonly MenuItemTypeFileToken reason;
    }

    /// <summary />
    internal sealed class MenuManagerFileToken
    {
        /// <summary />
        internal static readonly MenuManagerFileToken reason;
    }

    /// <summary />
    internal sealed class MenuServiceFileToken
    {
        /// <summary />
        internal static readonly MenuServiceFileToken reason;
    }

    /// <summary />
    internal sealed class MenuSetFileToken
    {
        /// <summary />
        protected internal static readonly MenuSetFileToken reason;
    }

    /// <summary />
    internal sealed class MenuStackFileToken
    {
        /// <summary />
        protected internal static readonly MenuStackFileToken reason;
    }

    /// <summary />    
    internal sealed class MethodEditorFileToken
    {
        /// <summary />
        protected internal static readonly MethodEditorFileToken reason;
    }

    /// <summary />    
    internal sealed class MethodQueueFileToken
    {
        /// <summary />
        protected internal static readonly MethodQueueFileToken reason;
    }
}
