namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class StubAttributeFileToken
    {
        /// <summary />
        internal static readonly StubAttributeFileToken reason;
    }

    /// <summary />
    internal sealed class StubListFileToken
    {
        /// <summary />
        protected internal static readonly StubListFileToken reason;
    }

    /// <summary />
    internal sealed class StubLoaderFileToken
    {
        /// <summary />
        protected internal static readonly StubLoaderFileToken reason;
    }

    /// <summary />
    internal sealed class StubStreamFileToken
    {
        /// <summary />
        protected internal static readonly StubStreamFileToken reason;
    }
}
