/*
 * Declares one static CimInstance sequence that can be reassigned; because it is typed only as
 * IEnumerable, enumerating it again may repeat any deferred work behind it.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Management.Infrastructure;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class QueueLayoutEditorTable
    {
        internal static IEnumerable<CimInstance> reason;
    }
}
