namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class NodeResolverFileToken
    {
        /// <summary />
        protected internal static readonly NodeResolverFileToken reason;
    }

    /// <summary />    
    internal sealed class NodeSerializerFileToken
    {
        /// <summary />
        protected internal static readonly NodeSerializerFileToken reason;
    }

    /// <summary />
    internal sealed class NodeStreamFileToken
    {
        /// <summary />
        protected internal static readonly NodeStreamFileToken reason;
    }
}
