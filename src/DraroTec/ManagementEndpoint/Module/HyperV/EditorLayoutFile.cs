namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />    
    internal sealed class EditorLayoutFileToken
    {
        /// <summary />
        protected internal static readonly EditorLayoutFileToken reason;
    }

    /// <summary />
    internal sealed class EditorSerializerFileToken
    {
        /// <summary />
        internal static readonly EditorSerializerFileToken reason;
    }

    /// <summary />    
    internal sealed class EditorServiceFileToken
    {
        /// <summary />
        protected internal static readonly EditorServiceFileToken reason;
    }

    /// <summary />
    internal sealed class EditorTokenFileToken
    {
        /// <summary />
        protected internal static readonly EditorTokenFileToken reason;
    }

    /// <summary />    
    internal sealed class EditorTypeFileToken
    {
        /// <summary />
        protected internal static readonly EditorTypeFileToken reason;
    }

    /// <summary />
    internal sealed class EmulatorDictionaryFileToken
    {
        /// <summary />
        protected internal static readonly EmulatorDictionaryFileToken reason;
    }

    /// <summary />
    internal sealed class EmulatorEditorFileToken
    {
        /// <summary />
        protected internal static readonly EmulatorEditorFileToken reason;
    }
}
