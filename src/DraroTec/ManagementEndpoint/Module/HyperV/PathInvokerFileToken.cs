/*
 * Declares one static Exception field that can be reassigned and is null until some code assigns
 * it.
 */
using System;
using System.Runtime.CompilerServices;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class PathInvokerFileToken
    {
        internal static Exception reason;
    }
}
