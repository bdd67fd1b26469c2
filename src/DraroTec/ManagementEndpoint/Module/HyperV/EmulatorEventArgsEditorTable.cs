/*
 * Declares one static InvokeMethodOptions field that is not readonly, so it is null until some
 * code assigns it.
 */
using System.Management;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class EmulatorEventArgsEditorTable
    {
        internal static InvokeMethodOptions reason;
    }
}
