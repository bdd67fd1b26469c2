using System.Security.Cryptography;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    public class ModuleCommand_SaveStateOfInstance : RoyalManagementEndpointModuleCIMCommandBase
    {
        public override string Name { get { return "hyperv-instancesaveState"; } }

        private static readonly string MODULE_HYPERV_CHANGESTATE_ARGUMENT_NAME = "instancename";
        private static readonly string MODULE_HYPERV_CHANGESTATE_ARGUMENT_FORCEPAUSE = "forcepause";
        private static readonly string MODULE_HYPERV_CHANGESTATE_ARGUMENT_NamespaceVersion = "";

        public ModuleCommand_SaveStateOfInstance()
        {
            Arguments.Add(new RoyalManagementEndpointModuleCommandArgument(MODULE_HYPERV_CHANGESTATE_ARGUMENT_NAME, "PSString", true, "", true));
            Arguments.Add(new RoyalManagementEndpointModuleCommandArgument(MODULE_HYPERV_CHANGESTATE_ARGUMENT_FORCEPAUSE, "PSBool", false, true.ToString(), true));
            Arguments.Add(new RoyalManagementEndpointModuleCommandArgument(MODULE_HYPERV_CHANGESTATE_ARGUMENT_NamespaceVersion, "PSString", true, "", true));
        }
        public override void HandleRequest(RoyalCommon.Server.DraroTec.DraroTecRequest request, RoyalCommon.Server.DraroTec.ResponseBuilder responsebuilder)
        {
            RequestHandled(request, responsebuilder);
            (new HyperV.StateChanger()).InstanceStateChange(request, responsebuilder, HyperV.StateChanger.StateChangeActions.SaveState, CommandProvider);
        }
    }
}
