/*
 * Holds the names of Hyper-V WMI classes as static string fields, so code can refer to each class
 * name through a field.
 */
using System;

namespace ManagementEndpoint.Module.HyperV
{
    internal class AssemblyObfuscation
    {
        /// <summary>
        /// These fields are neither const nor readonly, so any code in this assembly can reassign
        /// them at run time.
        /// </summary>
        public static String HyperV_MsvmComputerSystem = "Msvm_ComputerSystem";
        public static String HyperV_MsvmProcessor = "Msvm_Processor";
        public static String HyperV_MsvmMemory = "Msvm_Memory";
        public static String HyperV_MsvmPlannedComputerSystem = "Msvm_PlannedComputerSystem";
        public static String HyperV_MsvmVirtualSystemSettingData = "Msvm_VirtualSystemSettingData";
    }
}
