using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class PathInvokerFileToken
    {
        internal static Exception reason;
    }
}
