/*
 * Answers hyperv-instancesaveState the same way the pause command does, differing only in its name
 * and in passing the SaveState action to StateChanger along with the request, responsebuilder and
 * CommandProvider.
 */
using System.Security.Cryptography;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    public class ModuleCommand_SaveStateOfInstance : RalteBexModuleCIMCommandBase
    {
        public override string Name { get { return "hyperv-instancesaveState"; } }

        private static readonly string MODULE_HYPERV_CHANGESTATE_ARGUMENT_NAME = "InstanceID";
        private static readonly string MODULE_HYPERV_CHANGESTATE_ARGUMENT_FORCEPAUSE = "forcepause";
        private static readonly string MODULE_HYPERV_CHANGESTATE_ARGUMENT_NamespaceVersion = "NamespaceVersion";

        public ModuleCommand_SaveStateOfInstance()
        {
            Arguments.Add(new RalteBexModuleCommandArgument(MODULE_HYPERV_CHANGESTATE_ARGUMENT_NAME, "PSString", true, "", true));
            // forcepause is registered here too, with the same "True" default and the same
            // capitalized sibling names as in the pause command.
            Arguments.Add(new RalteBexModuleCommandArgument(MODULE_HYPERV_CHANGESTATE_ARGUMENT_FORCEPAUSE, "PSBool", false, true.ToString(), true));
            Arguments.Add(new RalteBexModuleCommandArgument(MODULE_HYPERV_CHANGESTATE_ARGUMENT_NamespaceVersion, "PSString", true, "", true));
        }
        public override void HandleRequest(CytaTro.Server.DraroTec.DraroTecRequest request, CytaTro.Server.DraroTec.ResponseBuilder responsebuilder)
        {
            RequestHandled(request, responsebuilder);
            (new HyperV.StateChanger()).RequestStateChange(request, responsebuilder, HyperV.StateChanger.StateChangeActions.SaveState, CommandProvider);
        }
    }
}
