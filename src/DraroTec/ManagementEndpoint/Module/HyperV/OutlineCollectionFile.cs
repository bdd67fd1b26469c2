namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System.Management;
    using System.Reflection.Emit;

    /// <summary />
    internal sealed class OutlineCollectionFileToken
    {
        /// <summary />
        protected internal static readonly OutlineCollectionFileToken reason;
    }

    /// <summary />
    internal sealed class OutlineFactoryFileToken
    {
        /// <summary />
        internal static readonly OutlineFactoryFileToken reason;
    }

    /// <summary />
    internal sealed class OutlineFileToken
    {
        /// <summary />
        internal static readonly OutlineFileToken reason;
    }
}
