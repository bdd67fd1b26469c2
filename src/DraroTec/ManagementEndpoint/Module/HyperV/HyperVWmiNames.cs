/*
 * Holds the Hyper-V WMI namespace path and class names as public static strings for other code to
 * read.
 */
namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    internal class HyperVWmiNames
    {
        /// <summary>
        /// The escaped backslashes give the runtime value root\virtualization\v2.
        /// </summary>
        public static string VirtualizationNamespace = "root\\virtualization\\v2";
        public static string ComputerSystemClass = "Msvm_ComputerSystem";
        public static string ConcreteJobClass = "Msvm_ConcreteJob";
        public static string MemorySettingDataClass = "Msvm_MemorySettingData";
        public static string ResourceAllocationSettingDataClass = "Msvm_ResourceAllocationSettingData";
    }
}
