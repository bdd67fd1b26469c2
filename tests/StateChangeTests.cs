using System;
using Xunit;

namespace DraroTec.ManagementEndpoint.Module.HyperV.Tests;

public class StateChangeTests
{
	[Fact]
	public void StartTurnsAnOffVmRunning()
	{
		string path = TestHost.Write(TestHost.Vm(TestHost.Build, "build", 3));

		var (builder, error) = TestHost.Run("StartInstance", TestHost.HostName, "InstanceID=" + TestHost.Build, "NamespaceVersion=V2");

		Assert.Null(error);
		Assert.Equal(0, builder.ReturnValue);
		Assert.Equal(2, TestHost.StateOf(path, TestHost.Build));
	}

	[Fact]
	public void StopTurnsARunningVmOff()
	{
		string path = TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2));

		var (_, error) = TestHost.Run("StopInstance", TestHost.HostName, "InstanceID=" + TestHost.Web, "NamespaceVersion=V2");

		Assert.Null(error);
		Assert.Equal(3, TestHost.StateOf(path, TestHost.Web));
	}

	[Fact]
	public void SaveStateSavesARunningVm()
	{
		string path = TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2));

		var (_, error) = TestHost.Run("hyperv-instancesaveState", TestHost.HostName, "InstanceID=" + TestHost.Web, "NamespaceVersion=V2");

		Assert.Null(error);
		Assert.Equal(6, TestHost.StateOf(path, TestHost.Web));
	}

	[Fact]
	public void PausePausesARunningVm()
	{
		string path = TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2));

		var (_, error) = TestHost.Run("hyperv-instancepause", TestHost.HostName, "InstanceID=" + TestHost.Web, "NamespaceVersion=V2");

		Assert.Null(error);
		Assert.Equal(9, TestHost.StateOf(path, TestHost.Web));
	}

	[Fact]
	public void RequestWithoutInstanceIdIsRefusedBeforeAnySessionOpens()
	{
		TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2));

		// The host is unreachable, so a session would have failed with a CimException.
		var (_, error) = TestHost.Run("StopInstance", "otherhost", "NamespaceVersion=V2");

		Assert.IsType<ArgumentException>(error);
	}

	[Fact]
	public void UnknownVmIdIsRefusedAndChangesNoVm()
	{
		string path = TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2));

		var (_, error) = TestHost.Run("StopInstance", TestHost.HostName, "InstanceID=" + TestHost.Sql, "NamespaceVersion=V2");

		Assert.IsType<ArgumentException>(error);
		Assert.Equal(2, TestHost.StateOf(path, TestHost.Web));
	}

	[Fact]
	public void RefusedTransitionEndsInArgumentExceptionWithTheHostsReturnCode()
	{
		string path = TestHost.Write(TestHost.Vm(TestHost.Build, "build", 3));

		var (builder, error) = TestHost.Run("hyperv-instancepause", TestHost.HostName, "InstanceID=" + TestHost.Build, "NamespaceVersion=V2");

		Assert.IsType<ArgumentException>(error);
		Assert.Equal(32775, builder.ReturnValue);
		Assert.Equal(3, TestHost.StateOf(path, TestHost.Build));
	}

	[Fact]
	public void V1PicksItsOwnPauseAndSaveCodes()
	{
		string path = TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2), TestHost.Vm(TestHost.Sql, "sql", 2));

		// The V1 namespace refuses the V2 codes 9 and 6, so success shows 32768 and 32769 were sent.
		var (_, pauseError) = TestHost.Run("hyperv-instancepause", TestHost.HostName, "InstanceID=" + TestHost.Web, "NamespaceVersion=V1");
		var (_, saveError) = TestHost.Run("hyperv-instancesaveState", TestHost.HostName, "InstanceID=" + TestHost.Sql, "NamespaceVersion=V1");

		Assert.Null(pauseError);
		Assert.Null(saveError);
		Assert.Equal(9, TestHost.StateOf(path, TestHost.Web));
		Assert.Equal(6, TestHost.StateOf(path, TestHost.Sql));
	}
}
