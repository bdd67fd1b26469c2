using System.Management;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class NodeManagerFileToken
    {
        internal static ManagementObjectSearcher reason;
    }
}
