/*
 * Test helper: writes a small Hyper-V host state for the stand-in host, points the stand-in at it,
 * and runs a command the way the agent does, through the module's registered command list.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Module;
using DraroTec.ManagementEndpoint.Module.HyperV;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraroTec.ManagementEndpoint.Module.HyperV.Tests;

internal static class TestHost
{
	public const string HostName = "TESTHOST";

	public const string Web = "11111111-1111-1111-1111-111111111111";

	public const string Build = "22222222-2222-2222-2222-222222222222";

	public const string Sql = "33333333-3333-3333-3333-333333333333";

	static TestHost()
	{
		// The host's setting that makes the module use CIM, as the example host's App.config does.
		Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
		config.AppSettings.Settings.Remove("UseCIMInsteadOfManagement");
		config.AppSettings.Settings.Add("UseCIMInsteadOfManagement", "true");
		config.Save();
		ConfigurationManager.RefreshSection("appSettings");
	}

	public static JsonObject Vm(string id, string name, int enabledState, string ip = "10.0.0.5")
	{
		bool running = enabledState == 2;
		return new JsonObject
		{
			["Name"] = id,
			["ElementName"] = name,
			["EnabledState"] = enabledState,
			["HealthState"] = 5,
			["OperationalStatus"] = new JsonArray(2),
			["OnTimeInMilliseconds"] = running ? 3723000 : 0,
			["ProcessID"] = running ? 1234 : null,
			["InstallDate"] = "20240105103000.000000+000",
			["TimeOfLastStateChange"] = "20250310081512.000000+000",
			["TimeOfLastConfigurationChange"] = "20250228174005.000000+000",
			["CreationTime"] = "20230704120000.000000+000",
			["GuestOperatingSystem"] = "Windows Server 2022",
			["Version"] = "10.0",
			["Generation"] = 2,
			["Notes"] = "notes of " + name,
			["ProcessorLoad"] = 7,
			["ProcessorLoadHistory"] = new JsonArray(5, 7, 9),
			["Heartbeat"] = 2,
			["NumberOfProcessors"] = 2,
			["Memory"] = new JsonObject
			{
				["Startup"] = 2048,
				["DynamicMemoryEnabled"] = true,
				["Minimum"] = 512,
				["Maximum"] = 4096,
				["Assigned"] = 1536,
				["Demand"] = 1000,
				["Buffer"] = 20,
				["SwapFilesInUse"] = false,
				["SpansPhysicalNumaNodes"] = false,
				["AvailablePercent"] = 25
			},
			["NetworkAdapters"] = new JsonArray(Adapter(ip))
		};
	}

	public static JsonObject Adapter(string ip)
	{
		return new JsonObject
		{
			["Id"] = Guid.NewGuid().ToString().ToUpperInvariant(),
			["IPAddresses"] = new JsonArray(ip),
			["Subnets"] = new JsonArray("255.255.255.0"),
			["DefaultGateways"] = new JsonArray("10.0.0.1"),
			["DNSServers"] = new JsonArray("10.0.0.2"),
			["DHCPEnabled"] = false
		};
	}

	/// <summary>
	/// Writes a host with these machines to a new file and points the stand-in host at it.
	/// </summary>
	public static string Write(params JsonObject[] machines)
	{
		string path = Path.Combine(Path.GetTempPath(), "hyperv-host-" + Guid.NewGuid() + ".json");
		JsonObject host = new JsonObject { ["HostName"] = HostName, ["VirtualMachines"] = new JsonArray(machines) };
		File.WriteAllText(path, host.ToJsonString());
		Environment.SetEnvironmentVariable("HYPERV_HOST_STATE", path);
		return path;
	}

	public static int StateOf(string path, string id)
	{
		JsonNode host = JsonNode.Parse(File.ReadAllText(path));
		return host["VirtualMachines"].AsArray().Single(vm => (string)vm["Name"] == id)["EnabledState"].GetValue<int>();
	}

	public static RalteBexModuleCIMCommandBase Command(string name)
	{
		return new BradeVanModuleHyperV().Commands.Single(command => command.Name == name);
	}

	/// <summary>
	/// Runs a registered command for a request to the given host with name=value arguments.
	/// </summary>
	public static (ResponseBuilder Builder, Exception Error) Run(string command, string host, params string[] arguments)
	{
		DraroTecRequest request = new DraroTecRequest { TargetDevice = host };
		foreach (string argument in arguments)
		{
			string[] pair = argument.Split('=', 2);
			request.Arguments[pair[0]] = pair[1];
		}
		ResponseBuilder builder = new ResponseBuilder();
		Exception error = Record.Exception(() => Command(command).HandleRequest(request, builder));
		return (builder, error);
	}
}
