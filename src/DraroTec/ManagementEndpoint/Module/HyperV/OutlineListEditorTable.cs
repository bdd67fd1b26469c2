/*
 * Declares one static List of VM_NetworkInformation that can be reassigned and is null until some
 * code assigns it.
 */
using System.Collections.Generic;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class OutlineListEditorTable
    {
        internal static List<VM_NetworkInformation> reason;
    }
}
