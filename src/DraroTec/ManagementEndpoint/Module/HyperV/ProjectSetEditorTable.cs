/*
 * Declares one static dictionary that maps each StackFrame key to an object array; it can be
 * reassigned and is null until assigned.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class ProjectSetEditorTable
    {
        internal static Dictionary<StackFrame, object[]> reason;
    }


}
