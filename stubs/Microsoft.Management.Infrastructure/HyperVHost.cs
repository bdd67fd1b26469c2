/*
 * Stand-in for Microsoft.Management.Infrastructure: an in-process stand-in of a Windows host
 * running Hyper-V, reached by CimSession instead of a WS-Man endpoint. Its state (host name,
 * virtual machines, memory, guest network settings) lives in a JSON file, path from the
 * HYPERV_HOST_STATE environment variable, else stubs/hyperv-host.json under the current
 * directory. Instances of the documented Msvm_* classes are built from that state on every
 * operation; RequestStateChange writes the changed state back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Microsoft.Management.Infrastructure;

internal sealed class HostState
{
	public string HostName { get; set; }
	public List<VmState> VirtualMachines { get; set; } = new List<VmState>();
}

internal sealed class VmState
{
	public string Name { get; set; }
	public string ElementName { get; set; }
	public ushort EnabledState { get; set; }
	public ushort HealthState { get; set; }
	public ushort[] OperationalStatus { get; set; }
	public ulong OnTimeInMilliseconds { get; set; }
	public uint? ProcessID { get; set; }
	public string InstallDate { get; set; }
	public string TimeOfLastStateChange { get; set; }
	public string TimeOfLastConfigurationChange { get; set; }
	public string CreationTime { get; set; }
	public string GuestOperatingSystem { get; set; }
	public string Version { get; set; }
	public int Generation { get; set; }
	public string Notes { get; set; }
	public ushort ProcessorLoad { get; set; }
	public ushort[] ProcessorLoadHistory { get; set; }
	public ushort Heartbeat { get; set; }
	public ushort NumberOfProcessors { get; set; }
	public MemoryState Memory { get; set; } = new MemoryState();
	public List<AdapterState> NetworkAdapters { get; set; } = new List<AdapterState>();
}

// Memory sizes in MB, as Hyper-V reports them.
internal sealed class MemoryState
{
	public ulong Startup { get; set; }
	public bool DynamicMemoryEnabled { get; set; }
	public ulong Minimum { get; set; }
	public ulong Maximum { get; set; }
	public ulong Assigned { get; set; }
	public ulong Demand { get; set; }
	public int Buffer { get; set; }
	public bool SwapFilesInUse { get; set; }
	public bool SpansPhysicalNumaNodes { get; set; }
	public int AvailablePercent { get; set; }
}

internal sealed class AdapterState
{
	public string Id { get; set; }
	public string[] IPAddresses { get; set; }
	public string[] Subnets { get; set; }
	public string[] DefaultGateways { get; set; }
	public string[] DNSServers { get; set; }
	public bool DHCPEnabled { get; set; }
}

internal sealed class HyperVHost
{
	const ushort Running = 2, Off = 3, Saved = 6, Paused = 9;
	const ushort V1Paused = 32768, V1Saved = 32769;
	const uint Completed = 0, InvalidParameter = 32773, InvalidState = 32775;
	// Suffix Hyper-V gives the memory settings of a virtual system, after its configuration.
	const string MemorySettingsId = "4764334D-E001-4176-82EE-5594EC9B530E";

	static readonly MemoryState DefaultMemory = new MemoryState { Startup = 1024, Minimum = 512, Maximum = 1048576 };
	static readonly JsonSerializerOptions readOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
	static readonly JsonSerializerOptions writeOptions = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	readonly string path;
	readonly HostState state;
	readonly bool v1;
	readonly string namespaceName;

	HyperVHost(string path, HostState state, bool v1)
	{
		this.path = path;
		this.state = state;
		this.v1 = v1;
		namespaceName = v1 ? "root/virtualization" : "root/virtualization/v2";
	}

	// Reads the state and checks that the computer and namespace are served by this host.
	public static HyperVHost Connect(string computerName, string namespaceName)
	{
		string path = Environment.GetEnvironmentVariable("HYPERV_HOST_STATE");
		if (string.IsNullOrEmpty(path))
			path = Path.Combine("stubs", "hyperv-host.json");
		HostState state = Load(path);

		bool local = string.IsNullOrEmpty(computerName) || computerName == "." || computerName.Equals("localhost", StringComparison.OrdinalIgnoreCase);
		if (!local && !computerName.Equals(state.HostName, StringComparison.OrdinalIgnoreCase))
			throw new CimException(NativeErrorCode.Failed, "The WS-Management client cannot connect to the destination '" + computerName + "': the computer name cannot be resolved or the computer is not reachable over the network.");

		// "\\SERVER\root\virtualization\v2", "root/virtualization/v2", ... all name the same namespace.
		string name = (namespaceName ?? "").Replace('/', '\\').Trim();
		if (name.StartsWith(@"\\", StringComparison.Ordinal))
		{
			int end = name.IndexOf('\\', 2);
			name = end < 0 ? "" : name.Substring(end + 1);
		}
		name = name.Trim('\\');
		if (name.Equals(@"root\virtualization\v2", StringComparison.OrdinalIgnoreCase))
			return new HyperVHost(path, state, false);
		if (name.Equals(@"root\virtualization", StringComparison.OrdinalIgnoreCase))
			return new HyperVHost(path, state, true);
		throw new CimException(NativeErrorCode.InvalidNamespace, "The namespace '" + namespaceName + "' does not exist on " + state.HostName + ".");
	}

	static HostState Load(string path)
	{
		try
		{
			HostState state = JsonSerializer.Deserialize<HostState>(File.ReadAllText(path), readOptions);
			if (state == null)
				throw new InvalidDataException("the file holds no host");
			return state;
		}
		catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is JsonException)
		{
			throw new CimException(NativeErrorCode.Failed, "Cannot read the Hyper-V host state file '" + Path.GetFullPath(path) + "': " + exception.Message);
		}
	}

	void Save()
	{
		try
		{
			File.WriteAllText(path, JsonSerializer.Serialize(state, writeOptions) + "\n");
		}
		catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
		{
			throw new CimException(NativeErrorCode.Failed, "Cannot write the Hyper-V host state file '" + Path.GetFullPath(path) + "': " + exception.Message);
		}
	}

	public List<CimInstance> Instances(string className)
	{
		switch ((className ?? "").ToLowerInvariant())
		{
			case "msvm_computersystem":
				return state.VirtualMachines.Select(ComputerSystem).Prepend(HostComputerSystem()).ToList();
			case "msvm_virtualsystemsettingdata":
				return state.VirtualMachines.Select(SettingData).ToList();
			case "msvm_summaryinformation":
				return state.VirtualMachines.Select(Summary).ToList();
			case "msvm_memorysettingdata":
				return state.VirtualMachines.Select(vm => MemorySetting(vm.Name, vm.Memory)).Append(MemorySetting("Definition", DefaultMemory)).ToList();
			case "msvm_guestnetworkadapterconfiguration" when !v1:
				return state.VirtualMachines.SelectMany(vm => vm.NetworkAdapters.Select(adapter => GuestNetwork(vm, adapter))).ToList();
			case "msvm_virtualsystemmanagementservice":
				return new List<CimInstance> { ManagementService() };
			default:
				throw new CimException(NativeErrorCode.InvalidClass, "The class '" + className + "' does not exist in the namespace " + namespaceName + ".");
		}
	}

	// The instance of the same class whose key properties match those of the given one.
	public CimInstance Find(CimInstance wanted)
	{
		if (wanted == null)
			throw new CimException(NativeErrorCode.InvalidParameter, "The instance to get is null.");
		List<CimProperty> keys = wanted.CimInstanceProperties.Where(property => property.Flags.HasFlag(CimFlags.Key)).ToList();
		if (keys.Count == 0)
			keys = wanted.CimInstanceProperties.ToList();
		CimInstance found = Instances(wanted.CimSystemProperties.ClassName)
			.FirstOrDefault(instance => keys.Count > 0 && keys.All(key => SameValue(instance.Get(key.Name), key.Value)));
		return found ?? throw new CimException(NativeErrorCode.NotFound, "No " + wanted.CimSystemProperties.ClassName + " instance with those keys exists.");
	}

	// Only Msvm_SettingsDefineState is known: a virtual machine (ManagedElement) to its settings (SettingData).
	public List<CimInstance> Associated(CimInstance source, string associationClass, string resultClass, string sourceRole, string resultRole)
	{
		if (source == null)
			throw new CimException(NativeErrorCode.InvalidParameter, "The source instance is null.");
		var result = new List<CimInstance>();
		VmState vm = Matches(source.CimSystemProperties.ClassName, "Msvm_ComputerSystem") ? FindVm(source.Get("Name") as string) : null;
		if (vm != null && AnyOr(associationClass, "Msvm_SettingsDefineState") && AnyOr(resultClass, "Msvm_VirtualSystemSettingData")
			&& AnyOr(sourceRole, "ManagedElement") && AnyOr(resultRole, "SettingData"))
			result.Add(SettingData(vm));
		return result;
	}

	public CimMethodResult Invoke(CimInstance target, string method, CimMethodParametersCollection parameters)
	{
		if (target == null)
			throw new CimException(NativeErrorCode.InvalidParameter, "The instance on which to invoke '" + method + "' is null.");
		string className = target.CimSystemProperties.ClassName;
		if (Matches(className, "Msvm_ComputerSystem") && Matches(method, "RequestStateChange"))
			return RequestStateChange(target, parameters);
		if (Matches(className, "Msvm_VirtualSystemManagementService") && Matches(method, "GetSummaryInformation"))
			return GetSummaryInformation(parameters);
		if (Matches(className, "Msvm_VirtualSystemManagementService") && Matches(method, "GetVirtualSystemThumbnailImage"))
			return GetThumbnailImage(parameters);
		return InvokeStatic(className, method);
	}

	// No class of this host has a static method; an unknown class is reported as such first.
	public CimMethodResult InvokeStatic(string className, string method)
	{
		Instances(className);
		throw new CimException(NativeErrorCode.MethodNotFound, "The method '" + method + "' does not exist on the class " + className + ".");
	}

	CimMethodResult RequestStateChange(CimInstance target, CimMethodParametersCollection parameters)
	{
		string name = target.Get("Name") as string;
		VmState vm = FindVm(name) ?? throw new CimException(NativeErrorCode.NotFound, "No virtual machine named '" + name + "' exists on " + state.HostName + ".");
		CimMethodParameter job = CimMethodParameter.Create("Job", null, CimType.Reference, CimFlags.Out);

		ushort wanted;
		switch (Number(parameters?["RequestedState"]?.Value))
		{
			case Running: wanted = Running; break;
			case Off: wanted = Off; break;
			case Saved when !v1: wanted = Saved; break;
			case Paused when !v1: wanted = Paused; break;
			case V1Saved when v1: wanted = Saved; break;
			case V1Paused when v1: wanted = Paused; break;
			default: return new CimMethodResult(InvalidParameter, job);
		}

		ushort current = vm.EnabledState;
		bool allowed = wanted switch
		{
			Running => current == Off || current == Saved || current == Paused,
			Off => current != Off,
			Saved => current == Running || current == Paused,
			_ => current == Running,
		};
		if (!allowed)
			return new CimMethodResult(InvalidState, job);

		vm.EnabledState = wanted;
		vm.TimeOfLastStateChange = Dmtf.Format(DateTime.UtcNow);
		vm.OnTimeInMilliseconds = 0;
		vm.ProcessID = wanted == Running ? ProcessIdOf(vm.Name) : null;
		Save();
		return new CimMethodResult(Completed, job);
	}

	CimMethodResult GetSummaryInformation(CimMethodParametersCollection parameters)
	{
		// RequestedInformation is accepted, but every summary carries all its properties.
		object settingData = parameters?["SettingData"]?.Value;
		IEnumerable<VmState> vms = settingData == null
			? state.VirtualMachines
			: (settingData is Array items ? items.Cast<object>() : new[] { settingData }).Select(VmOf).Where(vm => vm != null);
		CimInstance[] summaries = vms.Select(Summary).ToArray();
		return new CimMethodResult(Completed, CimMethodParameter.Create("SummaryInformation", summaries, CimType.InstanceArray, CimFlags.Out));
	}

	// A blank screen in RGB565: blue while the machine runs, black otherwise.
	CimMethodResult GetThumbnailImage(CimMethodParametersCollection parameters)
	{
		VmState vm = VmOf(parameters?["TargetSystem"]?.Value);
		long? width = Number(parameters?["WidthPixels"]?.Value), height = Number(parameters?["HeightPixels"]?.Value);
		if (vm == null || width == null || height == null || width <= 0 || height <= 0)
			return new CimMethodResult(InvalidParameter);
		ushort colour = vm.EnabledState == Running ? (ushort)0x1C9F : (ushort)0;
		var image = new byte[width.Value * height.Value * 2];
		for (int i = 0; i < image.Length; i += 2)
		{
			image[i] = (byte)colour;
			image[i + 1] = (byte)(colour >> 8);
		}
		return new CimMethodResult(Completed, CimMethodParameter.Create("ImageData", image, CimType.UInt8Array, CimFlags.Out));
	}

	CimInstance HostComputerSystem()
	{
		CimInstance host = New("Msvm_ComputerSystem");
		Add(host, "Name", state.HostName, CimType.String, true);
		Add(host, "ElementName", state.HostName, CimType.String);
		Add(host, "Caption", "Hosting Computer System", CimType.String);
		Add(host, "EnabledState", Running, CimType.UInt16);
		Add(host, "HealthState", (ushort)5, CimType.UInt16);
		Add(host, "OperationalStatus", new ushort[] { 2 }, CimType.UInt16Array);
		Add(host, "OnTimeInMilliseconds", null, CimType.UInt64);
		Add(host, "InstallDate", null, CimType.DateTime);
		Add(host, "TimeOfLastStateChange", null, CimType.DateTime);
		Add(host, "TimeOfLastConfigurationChange", null, CimType.DateTime);
		Add(host, "ProcessID", null, CimType.UInt32);
		return host;
	}

	CimInstance ComputerSystem(VmState vm)
	{
		CimInstance system = New("Msvm_ComputerSystem");
		Add(system, "Name", vm.Name, CimType.String, true);
		Add(system, "ElementName", vm.ElementName, CimType.String);
		Add(system, "Caption", "Virtual Machine", CimType.String);
		Add(system, "EnabledState", Presented(vm.EnabledState), CimType.UInt16);
		Add(system, "HealthState", vm.HealthState, CimType.UInt16);
		Add(system, "OperationalStatus", vm.OperationalStatus, CimType.UInt16Array);
		Add(system, "OnTimeInMilliseconds", vm.OnTimeInMilliseconds, CimType.UInt64);
		Add(system, "InstallDate", Dmtf.Parse(vm.InstallDate), CimType.DateTime);
		Add(system, "TimeOfLastStateChange", Dmtf.Parse(vm.TimeOfLastStateChange), CimType.DateTime);
		Add(system, "TimeOfLastConfigurationChange", Dmtf.Parse(vm.TimeOfLastConfigurationChange), CimType.DateTime);
		Add(system, "ProcessID", vm.ProcessID, CimType.UInt32);
		return system;
	}

	CimInstance SettingData(VmState vm)
	{
		CimInstance settings = New("Msvm_VirtualSystemSettingData");
		Add(settings, "InstanceID", "Microsoft:" + vm.Name, CimType.String, true);
		Add(settings, "ConfigurationID", vm.Name, CimType.String);
		Add(settings, "ElementName", vm.ElementName, CimType.String);
		Add(settings, "VirtualSystemSubType", SubType(vm), CimType.String);
		Add(settings, "Notes", string.IsNullOrEmpty(vm.Notes) ? new string[0] : new[] { vm.Notes }, CimType.StringArray);
		return settings;
	}

	CimInstance Summary(VmState vm)
	{
		bool running = vm.EnabledState == Running;
		CimInstance summary = New("Msvm_SummaryInformation");
		Add(summary, "Name", vm.Name, CimType.String);
		Add(summary, "InstanceID", "Microsoft:" + vm.Name, CimType.String, true);
		Add(summary, "ElementName", vm.ElementName, CimType.String);
		Add(summary, "CreationTime", Dmtf.Parse(vm.CreationTime), CimType.DateTime);
		Add(summary, "Notes", vm.Notes, CimType.String);
		Add(summary, "Version", vm.Version, CimType.String);
		Add(summary, "GuestOperatingSystem", vm.GuestOperatingSystem, CimType.String);
		Add(summary, "VirtualSystemSubType", SubType(vm), CimType.String);
		Add(summary, "EnabledState", Presented(vm.EnabledState), CimType.UInt16);
		Add(summary, "HealthState", vm.HealthState, CimType.UInt16);
		Add(summary, "Heartbeat", running ? vm.Heartbeat : (ushort)12, CimType.UInt16);
		Add(summary, "ProcessorLoad", running ? vm.ProcessorLoad : (ushort)0, CimType.UInt16);
		Add(summary, "ProcessorLoadHistory", vm.ProcessorLoadHistory, CimType.UInt16Array);
		Add(summary, "NumberOfProcessors", vm.NumberOfProcessors, CimType.UInt16);
		Add(summary, "MemoryUsage", running ? vm.Memory.Assigned : 0UL, CimType.UInt64);
		Add(summary, "MemoryAvailable", running ? vm.Memory.AvailablePercent : 0, CimType.SInt32);
		Add(summary, "AvailableMemoryBuffer", vm.Memory.Buffer, CimType.SInt32);
		Add(summary, "MemorySpansPhysicalNumaNodes", vm.Memory.SpansPhysicalNumaNodes, CimType.Boolean);
		Add(summary, "UpTime", vm.OnTimeInMilliseconds, CimType.UInt64);
		return summary;
	}

	// owner is the virtual machine GUID, or "Definition" for the template.
	CimInstance MemorySetting(string owner, MemoryState memory)
	{
		CimInstance setting = New("Msvm_MemorySettingData");
		Add(setting, "InstanceID", "Microsoft:" + owner + "\\" + MemorySettingsId, CimType.String, true);
		Add(setting, "ElementName", "Memory", CimType.String);
		Add(setting, "VirtualQuantity", memory.Startup, CimType.UInt64);
		Add(setting, "DynamicMemoryEnabled", memory.DynamicMemoryEnabled, CimType.Boolean);
		Add(setting, "Reservation", memory.Minimum, CimType.UInt64);
		Add(setting, "Limit", memory.Maximum, CimType.UInt64);
		Add(setting, "SwapFilesInUse", memory.SwapFilesInUse, CimType.Boolean);
		return setting;
	}

	CimInstance GuestNetwork(VmState vm, AdapterState adapter)
	{
		CimInstance configuration = New("Msvm_GuestNetworkAdapterConfiguration");
		Add(configuration, "InstanceID", "Microsoft:" + vm.Name + "\\" + adapter.Id, CimType.String, true);
		Add(configuration, "IPAddresses", adapter.IPAddresses, CimType.StringArray);
		Add(configuration, "Subnets", adapter.Subnets, CimType.StringArray);
		Add(configuration, "DefaultGateways", adapter.DefaultGateways, CimType.StringArray);
		Add(configuration, "DNSServers", adapter.DNSServers, CimType.StringArray);
		Add(configuration, "DHCPEnabled", adapter.DHCPEnabled, CimType.Boolean);
		Add(configuration, "ProtocolIFType", (ushort)4096, CimType.UInt16);
		return configuration;
	}

	CimInstance ManagementService()
	{
		CimInstance service = New("Msvm_VirtualSystemManagementService");
		Add(service, "Name", "vmms", CimType.String, true);
		Add(service, "ElementName", "Virtual Machine Management Service", CimType.String);
		Add(service, "CreationClassName", "Msvm_VirtualSystemManagementService", CimType.String, true);
		Add(service, "SystemName", state.HostName, CimType.String, true);
		return service;
	}

	CimInstance New(string className)
	{
		return new CimInstance(className, namespaceName, state.HostName);
	}

	static void Add(CimInstance instance, string name, object value, CimType type, bool key = false)
	{
		CimFlags flags = CimFlags.Property | (key ? CimFlags.Key : CimFlags.None) | (value == null ? CimFlags.NullValue : CimFlags.None);
		instance.CimInstanceProperties.Add(CimProperty.Create(name, value, type, flags));
	}

	// The V1 namespace reports paused and saved with its own codes.
	ushort Presented(ushort enabledState)
	{
		if (v1 && enabledState == Paused)
			return V1Paused;
		if (v1 && enabledState == Saved)
			return V1Saved;
		return enabledState;
	}

	static string SubType(VmState vm)
	{
		return "Microsoft:Hyper-V:SubType:" + vm.Generation;
	}

	VmState FindVm(string name)
	{
		return state.VirtualMachines.FirstOrDefault(vm => string.Equals(vm.Name, name, StringComparison.OrdinalIgnoreCase));
	}

	// The machine named by a settings instance or an object path: the first GUID it holds.
	VmState VmOf(object reference)
	{
		string text = reference is CimInstance instance
			? (instance.Get("InstanceID") ?? instance.Get("ConfigurationID") ?? instance.Get("Name")) as string
			: reference as string;
		Match guid = Regex.Match(text ?? "", "[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12}");
		return guid.Success ? FindVm(guid.Value) : null;
	}

	// A stable worker process id for a machine that starts.
	static uint ProcessIdOf(string name)
	{
		uint hash = 17;
		foreach (char c in name)
			hash = unchecked(hash * 31 + c);
		return 1000 + hash % 60000;
	}

	static long? Number(object value)
	{
		try
		{
			return value == null ? null : Convert.ToInt64(value, CultureInfo.InvariantCulture);
		}
		catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
		{
			return null;
		}
	}

	static bool SameValue(object a, object b)
	{
		if (a == null || b == null)
			return a == null && b == null;
		return string.Equals(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
	}

	static bool Matches(string name, string expected)
	{
		return string.Equals(name, expected, StringComparison.OrdinalIgnoreCase);
	}

	// An empty name in an association filter means "any".
	static bool AnyOr(string requested, string actual)
	{
		return string.IsNullOrEmpty(requested) || Matches(requested, actual);
	}
}

// CIM datetimes: "yyyyMMddHHmmss.ffffff+UUU", UUU the offset from UTC in minutes.
internal static class Dmtf
{
	public static DateTime? Parse(string text)
	{
		if (string.IsNullOrEmpty(text))
			return null;
		if (text.Length != 25 || !DateTime.TryParseExact(text.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime time)
			|| !int.TryParse(text.Substring(21), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int offsetMinutes))
			throw new CimException(NativeErrorCode.Failed, "'" + text + "' in the Hyper-V host state is not a CIM datetime.");
		return DateTime.SpecifyKind(time.AddMinutes(-offsetMinutes), DateTimeKind.Utc);
	}

	public static string Format(DateTime time)
	{
		if (time.Kind == DateTimeKind.Local)
			time = time.ToUniversalTime();
		return time.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + "+000";
	}
}
