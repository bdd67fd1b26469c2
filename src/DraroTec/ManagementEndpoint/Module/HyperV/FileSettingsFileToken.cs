namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class FileSettingsFileToken
    {
        /// <summary />
        protected internal static readonly FileSettingsFileToken reason;
    }
}
