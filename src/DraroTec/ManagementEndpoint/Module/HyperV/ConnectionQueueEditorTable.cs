/*
 * Declares one static ResourceManager field that is not readonly, so it is null until some code
 * assigns it.
 */
using System.Resources;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class ConnectionQueueEditorTable
    {
        internal static ResourceManager reason;
    }
}
