using System.Collections.Generic;
using System.Windows.Forms;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class OutlineListEditorTable
    {
        internal static List<VM_NetworkInformation> reason;
    }
}
