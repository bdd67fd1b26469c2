/*
 * Declares one static Type field that can be reassigned and is null until some code assigns it.
 */
using System;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class SolutionManagerEditorTable
    {
        internal static Type reason;
    }
}
