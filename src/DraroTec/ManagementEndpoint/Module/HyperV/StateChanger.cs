/*
 * Changes the power state of one virtual machine, chosen by its instance id, through either a CIM
 * session or WMI objects. RequestStateChange picks the path. Both paths read the instance id and
 * host version arguments and map the action to a numeric target state, with separate pause and
 * save codes for V1 and V2. Each then finds the machine and invokes the state change method with
 * that code. A returned code other than 0 or 4096 becomes an ArgumentException, with text from
 * GetReturnCodeDescription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.Management.Infrastructure;
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Module.Helper;
using DraroTec.Modules.Helper.CIM;

namespace DraroTec.ManagementEndpoint.Module.HyperV;

public class StateChanger
{
	/// <summary>
	/// Running and off share one code on both host versions, while paused and saved each have a V1
	/// and a V2 code.
	/// </summary>
	private const int StateRunning = 2;

	private const int StateOff = 3;

	private const int StatePausedV1 = 32768;

	private const int StatePausedV2 = 9;

	private const int StateSavedV1 = 32769;

	private const int StateSavedV2 = 6;

	/// <summary>
	/// The CIM path uses the namespace as a format string filled with the host machine name, and
	/// the WMI path hands it to GetManagementScope.
	/// </summary>
	private static readonly string NamespaceV1 = @"\\{0}\root\virtualization";

	private static readonly string NamespaceV2 = @"\\{0}\root\virtualization\v2";

	public enum StateChangeActions
	{
		SaveState = 0,
		Start = 1,
		Stop = 2,
		Pause = 3
	}

	public void RequestStateChange(DraroTecRequest request, ResponseBuilder builder, StateChangeActions action, string commandProvider)
	{
		// CIM is used for the command provider value tested here and always on Linux, where
		// System.Management cannot run; every other case goes through WMI.
		if (commandProvider == ".cimmode" || OperatingSystem.IsLinux())
		{
			RequestStateChangeCIM(request, builder, action);
			return;
		}
		RequestStateChangeWMI(request, builder, action);
	}

	public void RequestStateChangeCIM(DraroTecRequest request, ResponseBuilder builder, StateChangeActions action)
	{
		string instanceId = string.Empty;
		if (request.Arguments.ContainsKey("InstanceID"))
		{
			instanceId = request.Arguments["InstanceID"];
		}
		// An absent or empty instance id is rejected before any session is opened.
		if (instanceId == string.Empty)
		{
			throw new ArgumentException("");
		}
		string hostVersion = "";
		if (request.Arguments.ContainsKey("NamespaceVersion") && request.Arguments["NamespaceVersion"] != "")
		{
			hostVersion = request.Arguments["NamespaceVersion"];
		}
		if (hostVersion == string.Empty)
		{
			throw new ArgumentException("");
		}
		int requestedState;
		// Pause and SaveState choose between their V2 and V1 constants by comparing the host
		// version argument, while Start and Stop map to 2 and 3 for either version.
		switch (action)
		{
		case StateChangeActions.SaveState:
			requestedState = hostVersion == "V2" ? StateSavedV2 : StateSavedV1;
			break;
		case StateChangeActions.Start:
			requestedState = StateRunning;
			break;
		case StateChangeActions.Stop:
			requestedState = StateOff;
			break;
		case StateChangeActions.Pause:
			requestedState = hostVersion == "V2" ? StatePausedV2 : StatePausedV1;
			break;
		default:
			throw new ArgumentException("");
		}
		CimMethodParametersCollection parameters = new CimMethodParametersCollection();
		// The target state is sent as a ushort flagged as a key; every constant fits, the largest
		// being 32769.
		parameters.Add(CimMethodParameter.Create("RequestedState", (ushort)requestedState, CimFlags.Key));
		CimSession session = CimManager.CreateCimSession(request);
		string namespaceName = string.Format(hostVersion == "V2" ? NamespaceV2 : NamespaceV1, request.GetHostMachineName());
		IEnumerable<CimInstance> instances = session.QueryInstances(namespaceName, "WQL", string.Format("SELECT * FROM Msvm_ComputerSystem WHERE Name = '{0}'", instanceId));
		if (instances != null && instances.Any())
		{
			// Only the first machine the query returns is acted on.
			CimInstance virtualMachine = instances.FirstOrDefault();
			if (virtualMachine != null)
			{
				CimMethodResult methodResult = session.InvokeMethod(virtualMachine, "RequestStateChange", parameters);
				object returnValue = methodResult.ReturnValue.Value;
				string returnText = returnValue?.ToString() ?? "";
				// The return value is parsed from its text, so any integer CIM type works here.
				int returnCode = int.Parse(returnText);
				// The code is stored on the builder before the check, so the builder holds it even
				// when the exception below is thrown.
				builder.ReturnValue = returnCode;
				// Both 0 and 4096 count as success; any other code throws, and the message
				// includes the code and its description.
				if (returnCode != ReturnCode.Completed && builder.ReturnValue != ReturnCode.Started)
				{
					throw new ArgumentException(string.Format("", builder.ReturnValue, Environment.NewLine, GetReturnCodeDescription((uint)builder.ReturnValue)));
				}
			}
		}
		else
		{
			throw new ArgumentException(string.Format("", instanceId));
		}
	}

	public void RequestStateChangeWMI(DraroTecRequest request, ResponseBuilder builder, StateChangeActions action)
	{
		// System.Management works only on Windows, so this path fails at once on any other
		// platform.
		if (!OperatingSystem.IsWindows())
		{
			throw new PlatformNotSupportedException();
		}
		string instanceId = string.Empty;
		if (request.Arguments.ContainsKey("InstanceID"))
		{
			instanceId = request.Arguments["InstanceID"];
		}
		if (instanceId == string.Empty)
		{
			throw new ArgumentException("");
		}
		string hostVersion = "";
		if (request.Arguments.ContainsKey("NamespaceVersion") && request.Arguments["NamespaceVersion"] != "")
		{
			hostVersion = request.Arguments["NamespaceVersion"];
		}
		if (hostVersion == string.Empty)
		{
			throw new ArgumentException("");
		}
		int requestedState;
		switch (action)
		{
		case StateChangeActions.SaveState:
			requestedState = hostVersion == "V2" ? StateSavedV2 : StateSavedV1;
			break;
		case StateChangeActions.Start:
			requestedState = StateRunning;
			break;
		case StateChangeActions.Stop:
			requestedState = StateOff;
			break;
		case StateChangeActions.Pause:
			requestedState = hostVersion == "V2" ? StatePausedV2 : StatePausedV1;
			break;
		default:
			throw new ArgumentException("");
		}
		ManagementScope scope = ManagementObjectFactory.CreateScope(request, hostVersion == "V2" ? NamespaceV2 : NamespaceV1);
		// ManagementHelper returns null when no machine matches, and that null becomes an
		// ArgumentException naming both the instance and the host.
		ManagementObject virtualMachine = ManagementHelper.GetVirtualMachine(instanceId, scope);
		if (virtualMachine == null)
		{
			throw new ArgumentException(string.Format("", instanceId, request.GetHostMachineName()));
		}
		ManagementBaseObject inParams = virtualMachine.GetMethodParameters("RequestStateChange");
		inParams["RequestedState"] = requestedState;
		ManagementBaseObject outParams = virtualMachine.InvokeMethod("RequestStateChange", inParams, null);
		// The out parameter is unboxed directly to uint, so it must come back as a UInt32. Unlike
		// the CIM path, this path does not copy the code to builder.ReturnValue.
		bool succeeded = (uint)outParams["ReturnValue"] == ReturnCode.Completed || (uint)outParams["ReturnValue"] == ReturnCode.Started;
		if (!succeeded)
		{
			throw new ArgumentException(string.Format("", outParams["ReturnValue"].ToString(), Environment.NewLine, GetReturnCodeDescription((uint)outParams["ReturnValue"])));
		}
	}

	/// <summary>
	/// Turns a returned operation code into text for error messages. A code with no case falls to
	/// the default branch, which builds its text from the number with string.Format.
	/// </summary>
	private string GetReturnCodeDescription(uint returnCode)
	{
		string description = string.Empty;
		switch (returnCode)
		{
		case ReturnCode.Completed:
			description = "";
			break;
		case ReturnCode.Started:
			description = "";
			break;
		case ReturnCode.Failed:
			description = "";
			break;
		case ReturnCode.AccessDenied:
			description = "";
			break;
		case ReturnCode.NotSupported:
			description = "";
			break;
		case ReturnCode.Unknown:
			description = "";
			break;
		case ReturnCode.Timeout:
			description = "";
			break;
		case ReturnCode.InvalidParameter:
			description = "";
			break;
		case ReturnCode.SystemInUse:
			description = "";
			break;
		case ReturnCode.InvalidState:
			description = "";
			break;
		case ReturnCode.IncorrectDataType:
			description = "";
			break;
		case ReturnCode.SystemNotAvailable:
			description = "";
			break;
		case ReturnCode.OutofMemory:
			description = "";
			break;
		default:
			description = string.Format("", new object[] { returnCode });
			break;
		}
		return description;
	}
}
