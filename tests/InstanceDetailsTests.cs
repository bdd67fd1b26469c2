using System;
using System.Collections.Generic;
using CytaTro.Server.DraroTec;
using Xunit;

namespace DraroTec.ManagementEndpoint.Module.HyperV.Tests;

public class InstanceDetailsTests
{
	/// <summary>
	/// The command's own data calls, as joined: the summaries, then the memory settings.
	/// </summary>
	private static List<VM_SummaryInformation> Details(string vmId)
	{
		DraroTecRequest request = new DraroTecRequest { TargetDevice = TestHost.HostName };
		HyperVData data = new HyperVData { NamespaceVersion = HyperVData.NamespaceVersions.V2 };
		string provider = TestHost.Command("HyperV_GetInstances").CommandProvider;
		List<VM_SummaryInformation> result = HyperV_Helper.Hyper_SummaryVM(provider, data, request, vmId, out string error);
		HyperV_Helper.Hyper_MemoryVM(provider, data, request, result);
		Assert.Equal("", error);
		return result;
	}

	[Fact]
	public void RegisteredCommandRefusesToRunOffWindows()
	{
		TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2));

		var (_, error) = TestHost.Run("HyperV_GetInstances", TestHost.HostName, "VMID=" + TestHost.Web);

		Assert.Equal(OperatingSystem.IsWindows(), error == null);
		if (!OperatingSystem.IsWindows())
		{
			Assert.IsType<PlatformNotSupportedException>(error);
		}
	}

	[Fact]
	public void DataPathReturnsTheSummaryAndMemorySettingsOfTheVm()
	{
		TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2), TestHost.Vm(TestHost.Build, "build", 3));

		VM_SummaryInformation vm = Assert.Single(Details(TestHost.Web));

		Assert.Equal(TestHost.Web, vm.InstanceID);
		Assert.Equal(new DateTime(2023, 7, 4, 12, 0, 0, DateTimeKind.Utc).ToLocalTime(), vm.CreationTime);
		Assert.Equal(("10.0", "2", "Windows Server 2022", "notes of web"), (vm.Version, vm.Generation, vm.GuestOperatingSystem, vm.Notes));
		Assert.Equal((ushort)7, vm.ProcessorLoad);
		Assert.Equal(new ushort[] { 5, 7, 9 }, vm.ProcessorLoadHistory);
		Assert.Equal((1536L, 20L, false), (vm.AssignedMemory, vm.AvailableMemoryBuffer, vm.MemorySpansPhysicalNumaNodes));
		Assert.Equal((2048L, true, 512L, 4096L), (vm.StartupMemory, vm.DynamicMemoryEnabled, vm.MinimumMemory, vm.MaximumMemory));
	}

	[Fact]
	public void UnknownVmIdGivesAnEmptyList()
	{
		TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2));

		Assert.Empty(Details(TestHost.Sql));
	}

	[Fact]
	public void HeartbeatTextFollowsTheHostsHeartbeatCode()
	{
		TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2), TestHost.Vm(TestHost.Build, "build", 3));

		// A running guest reports 2 (OK); a stopped one cannot be contacted (12).
		Assert.Equal("On", Details(TestHost.Web)[0].Heartbeat);
		Assert.Equal("Pause", Details(TestHost.Build)[0].Heartbeat);
	}
}
