/*
 * Carries one virtual machine of the instance list as the backend reads it from
 * Msvm_ComputerSystem: its name and id, state text and code, health, operational status, uptime,
 * the three timestamps and the worker process id.
 */
using System;

namespace DraroTec.ManagementEndpoint.Module.HyperV;

public class HyperVInstanceEntry
{
	public string VmName { get; set; }

	public string State { get; set; }

	public ushort EnabledState { get; set; }

	public string Health { get; set; }

	public string OperationalStatus { get; set; }

	public string UpTime { get; set; }

	public DateTime? InstallDate { get; set; }

	public DateTime? TimeOfLastStateChange { get; set; }

	public DateTime? TimeOfLastConfigurationChange { get; set; }

	public int? ProcessId { get; set; }

	public string VmId { get; set; }
}
