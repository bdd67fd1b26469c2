namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System.Windows.Forms;

    /// <summary />
    internal sealed class TextFileEditorFileToken
    {
        /// <summary />    
        internal static readonly TextFileEditorFileToken reason;
    }
}
