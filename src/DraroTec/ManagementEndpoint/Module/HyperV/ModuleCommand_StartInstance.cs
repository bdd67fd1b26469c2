/*
 * Serves the StartInstance command. The constructor registers the instance id, host machine name
 * and cache time arguments. Each request first has its host machine name validated, then is handed
 * to StateChanger with the Start action.
 */
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Module;

namespace DraroTec.ManagementEndpoint.Module.HyperV;

public class ModuleCommand_StartInstance : global::DraroTec.ManagementEndpoint.Module.RalteBexModuleCIMCommandBase
{

	public override string Name => "StartInstance";

	public ModuleCommand_StartInstance()
	{
		base.RequiredArguments.Add(new RalteBexModuleCommandArgument("InstanceID", "VM instance id (Hex)", true, "", true));
		base.RequiredArguments.Add(new RalteBexModuleCommandArgument("HostMachineName", "The name of the host machine", false, "", true));
		base.RequiredArguments.Add(new RalteBexModuleCommandArgument("CacheTime", "Changes stat caching time. Use 0 to disable cache.", true, "", true));
		base.RequiredArguments.Add(new RalteBexModuleCommandArgument("NamespaceVersion", "Host namespace version: V1 or V2", true, "", true));
	}

	public override void HandleRequest(DraroTecRequest request, ResponseBuilder builder)
	{
		RalteBexModuleCommandExtensions.ValidateHostMachineNameArgument(this, request, builder);
		// CommandProvider is passed through so that StateChanger can choose between its CIM and
		// WMI paths.
		new StateChanger().RequestStateChange(request, builder, StateChanger.StateChangeActions.Start, base.CommandProvider);
	}
}
