namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System.Reflection.Emit;

    /// <summary />
    internal sealed class SolutionScopeFileToken
    {
        /// <summary />
        internal static readonly SolutionScopeFileToken reason;
    }

    /// <summary />
    internal sealed class SolutionStreamFileToken
    {
        /// <summary />
        internal static readonly SolutionStreamFileToken reason;
    }

    /// <summary />    
    internal sealed class SolutionTreeFileToken
    {
        /// <summary />
        internal static readonly SolutionTreeFileToken reason;
    }
}
