/*
 * Declares one static ManagementObjectSearcher field that is not readonly, shared across the
 * assembly, and null until some code assigns it.
 */
using System.Management;
using System.Reflection;
using System.Reflection.Emit;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class NodeManagerFileToken
    {
        internal static ManagementObjectSearcher reason;
    }
}
