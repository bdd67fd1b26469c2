namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System.Runtime.CompilerServices;

    /// <summary />
    internal sealed class LineEditorFileToken
    {
        /// <summary />
        internal static readonly LineEditorFileToken reason;
    }

    /// <summary />
    internal sealed class LineManagerFileToken
    {
        /// <summary />
        internal static readonly LineManagerFileToken reason;
    }

    /// <summary />
    internal sealed class LineOptionsFileToken
    {
        /// <summary />
        protected internal static readonly LineOptionsFileToken reason;
    }

    /// <summary />
    internal sealed class LineSerializerFileToken
    {
        /// <summary />
        internal static readonly LineSerializerFileToken reason;
    }
}
