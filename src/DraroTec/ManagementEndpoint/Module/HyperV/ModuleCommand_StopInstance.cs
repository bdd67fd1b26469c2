/*
 * Serves the StopInstance command. It declares the same three arguments as StartInstance. It
 * validates the host machine name, then asks StateChanger for the Stop action, so all of the
 * state-change logic lives in that one class.
 */
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Module;

namespace DraroTec.ManagementEndpoint.Module.HyperV;

public class ModuleCommand_StopInstance : global::DraroTec.ManagementEndpoint.Module.RalteBexModuleCIMCommandBase
{

	public override string Name => "StopInstance";

	public ModuleCommand_StopInstance()
	{
		base.RequiredArguments.Add(new RalteBexModuleCommandArgument("InstanceID", "VM instance id (Hex)", true, "", true));
		base.RequiredArguments.Add(new RalteBexModuleCommandArgument("HostMachineName", "The name of the host machine", false, "", true));
		base.RequiredArguments.Add(new RalteBexModuleCommandArgument("CacheTime", "Changes stat caching time. Use 0 to disable cache.", true, "", true));
		base.RequiredArguments.Add(new RalteBexModuleCommandArgument("NamespaceVersion", "Host namespace version: V1 or V2", true, "", true));
	}

	public override void HandleRequest(DraroTecRequest request, ResponseBuilder builder)
	{
		RalteBexModuleCommandExtensions.ValidateHostMachineNameArgument(this, request, builder);
		// CommandProvider reaches StateChanger unchanged, and StateChanger uses it to pick the CIM
		// or the WMI path.
		new StateChanger().RequestStateChange(request, builder, StateChanger.StateChangeActions.Stop, base.CommandProvider);
	}
}
