/*
 * Carries the summary details of one virtual machine as plain settable properties. CreationTime is
 * a nullable DateTime, so it can be left unset. ProcessorLoadHistory holds a series of ushort
 * samples of the same kind as ProcessorLoad.
 */
using System;

namespace DraroTec.ManagementEndpoint.Module.HyperV;

public class VM_SummaryInformation
{
	public string InstanceID { get; set; }

	public DateTime? CreationTime { get; set; }

	public string Version { get; set; }

	public string Generation { get; set; }

	public string GuestOperatingSystem { get; set; }

	public string Notes { get; set; }

	public ushort ProcessorLoad { get; set; }

	public ushort[] ProcessorLoadHistory { get; set; }

	public string Heartbeat { get; set; }

	public long StartupMemory { get; set; }

	public bool DynamicMemoryEnabled { get; set; }

	public long AvailableMemoryBuffer { get; set; }

	public bool MemorySpansPhysicalNumaNodes { get; set; }

	public long MinimumMemory { get; set; }

	public long MaximumMemory { get; set; }

	public long AssignedMemory { get; set; }

	public long MemoryDemand { get; set; }

	public string MemoryStatus { get; set; }
}
