/*
 * Declares one static list of StackFrame objects that can be reassigned and is null until some
 * code assigns it.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class ProjectTableEditorTable
    {
        internal static List<StackFrame> reason;
    }


}
