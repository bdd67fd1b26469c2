using System.IO;
using System.Windows.Forms;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class StreamOptionsEditorTable
    {
        internal static MemoryStream reason;
    }


}
