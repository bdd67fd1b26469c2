using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace DraroTec.ManagementEndpoint.Module.HyperV.Tests;

public class NetworkDetailsTests
{
	private static void TwoVmsWithThreeAdapters()
	{
		JsonObject web = TestHost.Vm(TestHost.Web, "web", 2, "10.0.0.11");
		JsonObject dhcp = TestHost.Adapter("192.168.1.11");
		dhcp["DHCPEnabled"] = true;
		web["NetworkAdapters"].AsArray().Add(dhcp);
		TestHost.Write(web, TestHost.Vm(TestHost.Build, "build", 3, "10.0.0.31"));
	}

	[Fact]
	public void ReturnsOneRowPerAdapterWithItsVmAndAddresses()
	{
		TwoVmsWithThreeAdapters();

		var (builder, error) = TestHost.Run("getInstances", TestHost.HostName);

		Assert.Null(error);
		Assert.Equal(new[] { TestHost.Web + " 10.0.0.11", TestHost.Web + " 192.168.1.11", TestHost.Build + " 10.0.0.31" }, builder.Rows.Select(row => row[0] + " " + row[1]));
		Assert.Equal(new object[] { "255.255.255.0", "10.0.0.1", "10.0.0.2", false }, builder.Rows[0][2..6]);
		Assert.Equal(true, builder.Rows[1][5]);
		Assert.Equal("v2", builder.Fields["Module_Argument_NamespaceVersion"]);
		Assert.Equal(0, builder.ExitCode);
	}

	[Fact]
	public void VmIdSelectsOnlyThatVmsAdapters()
	{
		TwoVmsWithThreeAdapters();

		var (builder, _) = TestHost.Run("getInstances", TestHost.HostName, "Module_Argument_VMID=" + TestHost.Build);

		Assert.Equal(TestHost.Build, Assert.Single(builder.Rows)[0]);
	}

	[Fact]
	public void UnreachableHostSetsExitCodeMinus3AndThrows()
	{
		TwoVmsWithThreeAdapters();

		var (builder, error) = TestHost.Run("getInstances", "otherhost");

		Assert.IsType<Exception>(error);
		Assert.Equal(-3, builder.ExitCode);
		Assert.Equal(2, builder.Messages.Count);
	}
}
