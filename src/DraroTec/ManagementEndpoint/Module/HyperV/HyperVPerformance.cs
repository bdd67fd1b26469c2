namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    public class HyperVPerformance
    {
        public string VmName { get; set; }
        public string PerformanceCounter { get; set; }
        public string Value { get; set; }
    }
}
