/*
 * Carries one virtual machine's network settings, keyed by instance id, as plain settable
 * properties.
 */
namespace DraroTec.ManagementEndpoint.Module.HyperV;

public class VM_NetworkInformation
{
	public string InstanceID { get; set; }

	public string DefaultGateways { get; set; }

	public string DNSServers { get; set; }

	public string IPAddresses { get; set; }

	public string Subnets { get; set; }

	public bool DHCPEnabled { get; set; }
}
