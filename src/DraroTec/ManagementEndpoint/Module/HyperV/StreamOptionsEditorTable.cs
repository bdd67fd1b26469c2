/*
 * Declares one static MemoryStream field that can be reassigned and is null until some code
 * assigns it.
 */
using System.IO;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class StreamOptionsEditorTable
    {
        internal static MemoryStream reason;
    }


}
