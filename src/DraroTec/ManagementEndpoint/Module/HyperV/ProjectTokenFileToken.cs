namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class ProjectTokenFileToken
    {
        /// <summary />
        internal static readonly ProjectTokenFileToken reason;

        /// <summary />    
        protected internal static readonly ProjectTokenFileToken previousGenerator;
    }
}
