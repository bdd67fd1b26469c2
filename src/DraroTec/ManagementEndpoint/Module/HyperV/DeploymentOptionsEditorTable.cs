
/*
 * Declares one static VM_SummaryInformation field that can be reassigned and holds its type's
 * default value until assigned.
 */
namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class DeploymentOptionsEditorTable
    {
        internal static VM_SummaryInformation reason;
    }
}
