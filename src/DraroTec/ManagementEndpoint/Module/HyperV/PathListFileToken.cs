namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class PathListFileToken
    {
        /// <summary />
        protected internal static readonly PathListFileToken reason;
    }
}
