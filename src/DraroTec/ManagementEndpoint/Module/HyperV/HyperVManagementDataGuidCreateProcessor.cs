/*
 * Static handlers for CIM prompt and confirmation messages write them to Logger and the console.
 * The two handlers that return a response always answer CimResponseType.Yes. The private
 * constructor keeps the class from being instantiated.
 */
using System;
using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Options;
using DraroTec.ManagementEndpoint.Module.Helper;
using DraroTec.ManagementEndpoint.Module.Helper.CimManager;
using DraroTec.Modules.Helper.CIM;

namespace DraroTec.ManagementEndpoint.Module.HyperV;

internal class HyperVManagementDataGuidCreateProcessor {
    private HyperVManagementDataGuidCreateProcessor() {}


    public static void ShowPromptString(uint actionId, string description) {
        Logger.Message("Prompt String {");
        Console.WriteLine("actionID={0},description=\"{1}\".", actionId, description);
    }

    public static void ShowConfirmProcessing(string query, string target, string description, uint actionId, uint parentActionId) {
        Logger.Message("CimWrapper.ConfirmProcessing {");
        // The format indices reorder the array: {0} and {1} are target and description, {2} and
        // {3} the action and parent action ids.
        Console.WriteLine("actionID={2},parentActionID={3},target=\"{0}\",description=\"{1}\".",
            new object[] { target, description, actionId, parentActionId });
    }

    /// <summary>
    /// Ignores cimInstance and always returns Yes.
    /// </summary>
    public static CimResponseType ShowConfirmConstraint(CimInstance cimInstance) {
        Logger.Message("CimWrapper.ShouldConstraint {");
        Logger.Message("}");

        return CimResponseType.Yes;
    }
    /// <summary>
    /// Logs responseMessage as an error and returns Yes whatever promptType is.
    /// </summary>
    public static CimResponseType ShowPromptStringResult(string responseMessage, CimPromptType promptType) {
        Logger.Message("HyperVManagementDataProcessor.ConfirmProcessing {");
        Logger.Error("HyperVManagementDataProcessor.ConfirmProcessing", responseMessage);

        return CimResponseType.Yes;
    }
}
