/*
 * Declares one static non-generic IList field that can be reassigned and is null until some code
 * assigns it.
 */
using System.Collections;
using System.Collections.Generic;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class LineSettingsEditorTable
    {
        internal static IList reason;
    }
}
