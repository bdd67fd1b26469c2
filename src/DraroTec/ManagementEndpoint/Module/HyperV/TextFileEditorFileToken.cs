namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    /// <summary />
    internal sealed class TextFileEditorFileToken
    {
        /// <summary />    
        internal static readonly TextFileEditorFileToken reason;
    }
}
