/*
 * Stand-in for the endpoint agent's module framework (module SDK): the module base the agent
 * creates, the base of its CIM commands and the command argument. The agent looks a command up by
 * Name and calls HandleRequest. Members that the module's files call under several names
 * (RequiredArguments/Arguments/CommandArguments, Value/ArgumentValue/getValue, the pre-handle
 * checks) are one member called under each name.
 */
using System;
using System.Collections.Generic;
using CytaTro.Server.DraroTec;

namespace DraroTec.ManagementEndpoint.Module;

public abstract class RalteBexModuleBase
{
	public List<RalteBexModuleCIMCommandBase> Commands { get; } = new List<RalteBexModuleCIMCommandBase>();

	public abstract string ModuleID { get; }

	public abstract string GetModuleVersion();
}

public abstract class RalteBexModuleCIMCommandBase
{
	public const string FIELD_UUID = "UUID";
	public const string FIELD_State = "State";
	public const string FIELD_HypervisorVersion = "HypervisorVersion";
	public const string FIELD_State_Detailed = "State_Detailed";
	public const string FIELD_State_Health = "State_Health";
	public const string FIELD_State_Configuration = "State_Configuration";
	public const string FIELD_Uptime = "Uptime";
	public const string FIELD_ReplicationHealth_State = "ReplicationHealth_State";
	public const string FIELD_ReplicationHealth_Mode = "ReplicationHealth_Mode";
	public const string FIELD_NumberOfCPU = "NumberOfCPU";
	public const string FIELD_MemoryUsageMB = "MemoryUsageMB";
	public const string FIELD_AllocatedRam = "AllocatedRam";
	public const string FIELD_ActiveCPUPercent = "ActiveCPUPercent";
	public const string FIELD_Name = "Name";
	public const string FIELD_Networks = "Networks";
	public const string FIELD_ThumbnailImage = "ThumbnailImage";
	public const string FIELD_Error = "Error";
	public const string FIELD_RETRIEVED_ITEMCOUNT = "RetrievedItemCount";

	public abstract string Name { get; }

	public abstract void HandleRequest(DraroTecRequest request, ResponseBuilder builder);

	public List<RalteBexModuleCommandArgument> RequiredArguments { get; } = new List<RalteBexModuleCommandArgument>();

	public List<RalteBexModuleCommandArgument> Arguments => RequiredArguments;

	public List<RalteBexModuleCommandArgument> CommandArguments => RequiredArguments;

	/// <summary>
	/// The provider the agent asks the command to use; the agent sets it when it loads the module.
	/// </summary>
	public string CommandProvider { get; set; } = "";

	public PrivilegeCheck.RequiredPrivilege? RequiredPrivilege { get; private set; }

	public bool AllowPerformanceQueries { get; private set; }

	public int CurrentCacheValidityInSeconds { get; set; }

	public void RequirePrivilege(PrivilegeCheck.RequiredPrivilege privilege)
	{
		RequiredPrivilege = privilege;
	}

	/// <summary>
	/// Refuses a request that names no target host before the command starts on it.
	/// </summary>
	public void PreHandleRequestCheck(DraroTecRequest request, ResponseBuilder builder)
	{
		if (string.IsNullOrEmpty(request.TargetDevice))
		{
			throw new ArgumentException("The request names no target host.");
		}
	}

	public void RequestHandled(DraroTecRequest request, ResponseBuilder builder)
	{
		PreHandleRequestCheck(request, builder);
	}

	public void PrepareResponse(DraroTecRequest request, ResponseBuilder builder)
	{
		PreHandleRequestCheck(request, builder);
	}

	/// <summary>
	/// Gives every declared argument the request leaves out its default value.
	/// </summary>
	public void Initialize(Dictionary<string, string> arguments)
	{
		foreach (RalteBexModuleCommandArgument argument in RequiredArguments)
		{
			arguments.TryAdd(argument.Name, argument.DefaultValue);
		}
	}

	public Dictionary<string, string> RequestArgumentValue(DraroTecRequest request)
	{
		return request.Arguments;
	}

	public void SetAllowPerformanceQueries(Dictionary<string, string> arguments)
	{
		AllowPerformanceQueries = arguments.Count > 0;
	}

	public string Token(DraroTecRequest request)
	{
		return request["token"];
	}

	public int RequestPages(DraroTecRequest request)
	{
		return int.TryParse(request["pages"], out int pages) ? pages : 0;
	}

	public int RequestPage(DraroTecRequest request)
	{
		return int.TryParse(request["page"], out int page) ? page : 0;
	}

	public long RequestedSocketIndex(DraroTecRequest request)
	{
		return long.TryParse(request["socketindex"], out long index) ? index : 0;
	}
}

public class RalteBexModuleCommandArgument
{
	public RalteBexModuleCommandArgument(string name, bool required, string description, bool visible)
		: this(name, description, required, "", visible)
	{
	}

	public RalteBexModuleCommandArgument(string name, string description, bool required, string defaultValue, bool visible)
	{
		Name = name;
		Description = description;
		Required = required;
		DefaultValue = defaultValue;
	}

	public string Name { get; }

	public string ArgumentName => Name;

	public string Description { get; }

	public bool Required { get; }

	public string DefaultValue { get; }

	/// <summary>
	/// The request's value for this argument, or its default when the request leaves it out.
	/// </summary>
	public string Value(Dictionary<string, string> arguments)
	{
		return arguments.TryGetValue(Name, out string value) ? value : DefaultValue;
	}

	public string ArgumentValue(Dictionary<string, string> arguments)
	{
		return Value(arguments);
	}

	public string getValue(DraroTecRequest request)
	{
		return Value(request.Arguments);
	}
}

public class RoyalManagementEndpointModuleCommandArgumentDISPLAY_NAME : RalteBexModuleCommandArgument
{
	public RoyalManagementEndpointModuleCommandArgumentDISPLAY_NAME(string name, bool required, string description, bool visible)
		: base(name, required, description, visible)
	{
	}
}

public static class RalteBexModuleCommandExtensions
{
	/// <summary>
	/// A HostMachineName argument, when the request carries one, must be a well-formed host name.
	/// </summary>
	public static void ValidateHostMachineNameArgument(RalteBexModuleCIMCommandBase command, DraroTecRequest request, ResponseBuilder builder)
	{
		if (request.Arguments.TryGetValue("HostMachineName", out string hostName) && Uri.CheckHostName(hostName) == UriHostNameType.Unknown)
		{
			throw new ArgumentException("HostMachineName is no valid host name: " + hostName);
		}
	}
}
