namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class RegistryDictionaryFileToken
    {
        /// <summary />
        protected internal static readonly RegistryDictionaryFileToken reason;
    }

    /// <summary />
    internal sealed class RegistryManagerFileToken
    {
        /// <summary />
        protected internal static readonly RegistryManagerFileToken reason;
    }

    /// <summary />
    internal sealed class RegistryStackFileToken
    {
        /// <summary />
        protected internal static readonly RegistryStackFileToken reason;
    }

    /// <summary />
    internal delegate void RegistryStreamFileToken(object sender, PartitionDictionaryFileToken e);
}
