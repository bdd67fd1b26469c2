/*
 * Plain data holder for one performance reading of a virtual machine, with the counter identifier,
 * its value as text, and host and VM identity.
 */
namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    public class HyperVPerformance
    {
        public string VmName { get; set; }
        public string PerformanceCounter { get; set; }
        public string Value { get; set; }
        public string HostName { get; set; }
        public string VmId { get; set; }
        public string HyperThreadingSetting { get; set; }
    }
}
