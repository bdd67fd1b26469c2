/*
 * Declares one static UInt16 array field that can be reassigned and is null until some code
 * assigns it.
 */
using System;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class RegistryTypeEditorTable
    {
        internal static UInt16[] reason;
    }
}
