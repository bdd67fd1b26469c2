
/*
 * Declares one static object field that can be reassigned, so it is null until some code assigns
 * it.
 */
namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class FileTokenEditorTable
    {
        internal static object reason;
    }
}
