namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class SolutionAttributeFileToken
    {
        /// <summary />    
        protected internal static readonly SolutionAttributeFileToken reason;
    }

    /// <summary />    
    internal sealed class SolutionFactoryFileToken
    {
        /// <summary />
        internal static readonly SolutionFactoryFileToken reason;
    }
}
