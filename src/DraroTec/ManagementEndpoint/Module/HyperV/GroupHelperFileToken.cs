/*
 * Declares one static ManagementObjectCollection field that can be reassigned and is null until
 * some code assigns it.
 */
using System.Management;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class GroupHelperFileToken
    {
        internal static ManagementObjectCollection reason;
    }
}
