using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace DraroTec.ManagementEndpoint.Module.HyperV.Tests;

public class GetInstancesTests
{
	[Fact]
	public void ListsEveryVmWithItsNameStateAndHealth()
	{
		TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2), TestHost.Vm(TestHost.Build, "build", 3), TestHost.Vm(TestHost.Sql, "sql", 6));

		var (builder, error) = TestHost.Run("hyperv-getinstances", TestHost.HostName);

		Assert.Null(error);
		Assert.Equal(0, builder.ExitCode);
		Assert.Equal(new[] { "web|Running|OK", "build|Off|OK", "sql|Enabled but Offline|OK" }, builder.Rows.Select(row => row[0] + "|" + row[1] + "|" + row[3]));
		Assert.Equal(new object[] { 2, 3, 6 }, builder.Rows.Select(row => row[2]));
		Assert.Equal(new[] { TestHost.Web, TestHost.Build, TestHost.Sql }, builder.Rows.Select(row => row[10]));
		Assert.Equal(3, builder.Fields["RetrievedItemCount"]);
		Assert.Equal("2019AndNewer", builder.Fields["namespaceversion"]);
		// Each value is of the type its column declares: the dates as dates, the process id as a number.
		Assert.All(builder.Rows, row => Assert.All(row.Zip(builder.Columns), cell => Assert.True(cell.First == null || cell.Second.Type.IsInstanceOfType(cell.First), cell.Second.Name)));
		Assert.Equal(1234, builder.Rows[0][9]);
	}

	[Fact]
	public void SocketIndexLimitsTheNumberOfVmsReturned()
	{
		TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2), TestHost.Vm(TestHost.Build, "build", 3), TestHost.Vm(TestHost.Sql, "sql", 6));

		var (builder, _) = TestHost.Run("hyperv-getinstances", TestHost.HostName, "socketindex=2");

		Assert.Equal(new object[] { "web", "build" }, builder.Rows.Select(row => row[0]));
		Assert.Equal(2, builder.Fields["RetrievedItemCount"]);
	}

	[Fact]
	public void FilterReturnsOnlyTheMatchingVmWithItsPerformance()
	{
		TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2), TestHost.Vm(TestHost.Build, "build", 3));

		var (builder, error) = TestHost.Run("hyperv-getinstances", TestHost.HostName, "instancefilter=" + TestHost.Build.ToLowerInvariant(), "includeperformanceinfo=true");

		Assert.Null(error);
		object[] row = Assert.Single(builder.Rows);
		Assert.Equal("build", row[0]);
		Assert.Equal("5,7,9", row[13]);
		Assert.Equal("True", builder.Fields["PerformanceDataAvailable"]);
	}

	[Fact]
	public void UnreachableHostEndsInTheFailurePathAfterTryingV2ThenV1()
	{
		TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2));

		var (builder, error) = TestHost.Run("hyperv-getinstances", "otherhost");

		Assert.IsType<Exception>(error);
		Assert.Equal(-3, builder.InternalProcessingError);
		Assert.Equal(2, builder.Errors.Count);
		Assert.Contains("fallback to IMS1", builder.Errors[0]);
		Assert.Contains("otherhost", error.Message);
	}

	[Fact]
	public void StateHealthOperationalStatusAndDatesFollowTheHyperVCodes()
	{
		JsonObject paused = TestHost.Vm(TestHost.Web, "paused", 9);
		paused["HealthState"] = 20;
		paused["OperationalStatus"] = new JsonArray(3, 32770);
		JsonObject saved = TestHost.Vm(TestHost.Sql, "saved", 6);
		saved["HealthState"] = 25;
		saved["OperationalStatus"] = new JsonArray(2, 32773);
		TestHost.Write(paused, saved);

		var (builder, _) = TestHost.Run("hyperv-getinstances", TestHost.HostName, "namespaceversion=2016AndOlder");

		Assert.Equal("2016AndOlder", builder.Fields["namespaceversion"]);
		Assert.Equal(new[] { "Paused|Major Failure|Degraded, Deleting Snapshot", "Saved|Critical Failure|OK" }, builder.Rows.Select(row => row[1] + "|" + row[3] + "|" + row[4]));
		Assert.Equal(new object[] { 32768, 32769 }, builder.Rows.Select(row => row[2]));
		Assert.Equal(new DateTime(2024, 1, 5, 10, 30, 0, DateTimeKind.Utc).ToLocalTime(), builder.Rows[0][6]);
	}
}
