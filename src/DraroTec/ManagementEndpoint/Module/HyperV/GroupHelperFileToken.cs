using System.Management;
using System.Windows.Forms;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class GroupHelperFileToken
    {
        internal static ManagementObjectCollection reason;
    }
}
