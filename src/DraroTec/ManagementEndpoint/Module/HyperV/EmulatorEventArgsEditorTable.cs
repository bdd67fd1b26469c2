using System.Management;
using System.Windows.Forms;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class EmulatorEventArgsEditorTable
    {
        internal static InvokeMethodOptions reason;
    }
}
