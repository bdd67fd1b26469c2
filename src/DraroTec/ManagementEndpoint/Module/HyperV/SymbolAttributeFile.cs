namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System.Runtime.CompilerServices;

    /// <summary />
    internal sealed class SymbolAttributeFileToken
    {
        /// <summary />
        internal static readonly SymbolAttributeFileToken reason;
    }

    /// <summary />
    internal sealed class SymbolManagerFileToken
    {
        /// <summary />
        protected internal static readonly SymbolManagerFileToken reason;
    }

    /// <summary />
    internal sealed class SymbolResolverFileToken
    {
        /// <summary />
        protected internal static readonly SymbolResolverFileToken reason;
    }

    /// <summary />    
    internal sealed class SymbolServiceFileToken
    {
        /// <summary />
        internal static readonly SymbolServiceFileToken reason;
    }

    /// <summary />
    internal sealed class SymbolTypeFileToken
    {
        /// <summary />
        protected internal static readonly SymbolTypeFileToken reason;
    }
}
