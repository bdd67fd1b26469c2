/*
 * Defines the Hyper-V module: it reports a fixed module id and takes its version from the assembly
 * that holds this class. Its constructor fills the inherited Commands list with the eight command
 * objects the module serves.
 */
using System.Reflection;
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Module;

namespace DraroTec.ManagementEndpoint.Module.HyperV;

public class BradeVanModuleHyperV : RalteBexModuleBase
{
	public static readonly string MODULE_ID_HyperV = "DraroTec.ManagementEndpoint.Module.HyperV";

	public override string ModuleID => MODULE_ID_HyperV;

	public override string GetModuleVersion()
	{
		// The version string comes from the compiled assembly's metadata, not from a constant.
		return Assembly.GetAssembly(typeof(BradeVanModuleHyperV)).GetName().Version.ToString();
	}

	public BradeVanModuleHyperV()
	{
		base.Commands.Add(new ModuleCommand_GetInstances());
		base.Commands.Add(new ModuleCommand_StartInstance());
		base.Commands.Add(new ModuleCommand_StopInstance());
		base.Commands.Add(new ModuleCommand_SaveStateOfInstance());
		base.Commands.Add(new ModuleCommand_PauseInstance());
		base.Commands.Add(new ModuleCommand_GetThumbnail());
		base.Commands.Add(new ModuleCommand_GetInstanceDetails());
		base.Commands.Add(new ModuleCommand_GetInstanceNetworkDetails());
	}
}
