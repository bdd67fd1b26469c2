using System.Linq;
using Xunit;

namespace DraroTec.ManagementEndpoint.Module.HyperV.Tests;

public class ModuleTests
{
	[Fact]
	public void RegistersTheEightCommandsWithIdAndAssemblyVersion()
	{
		BradeVanModuleHyperV module = new BradeVanModuleHyperV();

		Assert.Equal("DraroTec.ManagementEndpoint.Module.HyperV", module.ModuleID);
		Assert.Equal(typeof(BradeVanModuleHyperV).Assembly.GetName().Version.ToString(), module.GetModuleVersion());
		Assert.Equal(new[] { "hyperv-getinstances", "StartInstance", "StopInstance", "hyperv-instancesaveState", "hyperv-instancepause", "hyperv-getthumbnail", "HyperV_GetInstances", "getInstances" },
			module.Commands.Select(command => command.Name));
	}
}
