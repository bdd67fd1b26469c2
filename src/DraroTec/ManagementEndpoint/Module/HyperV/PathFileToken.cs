namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class PathFileToken
    {
        /// <summary />
        protected internal static readonly PathFileToken reason;
    }
}
