/*
 * Declares one static ObjectGetOptions field that is not readonly, so it is null until some code
 * assigns it.
 */
using System.Management;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class ConnectionProviderEditorTable
    {
        internal static ObjectGetOptions reason;
    }
}
