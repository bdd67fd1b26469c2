using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    public class ModuleCommand_GetInstances : RoyalManagementEndpointModuleCIMCommandBase
    {
        public override string Name { get { return MODULE_COMMAND_GetInstances; } }
        public ModuleCommand_GetInstances()
        {
            Arguments.Add(new RoyalManagementEndpointModuleCommandArgument(ARGUMENT_Token, false, "", true));
            Arguments.Add(new RoyalManagementEndpointModuleCommandArgument(MODULE_ARGUMENT_NamespaceVersion, "PSString", false, "", true));
            Arguments.Add(new RoyalManagementEndpointModuleCommandArgument(MODULE_ARGUMENT_INSTANCEFILTER, "PSString", false, "", true));
            Arguments.Add(new RoyalManagementEndpointModuleCommandArgument(MODULE_ARGUMENT_INCLUDEPERFORMANCEINFO, false, "", true));
        }
        public static readonly string MODULE_COMMAND_GetInstances = "hyperv-getinstances";
        private static readonly string ARGUMENT_Token = "token";
        public static readonly string MODULE_ARGUMENT_NamespaceVersion = "namespaceversion";
        public static readonly string MODULE_ARGUMENT_INSTANCEFILTER = "instancefilter";
        public static readonly string MODULE_ARGUMENT_INCLUDEPERFORMANCEINFO = "includeperformanceinfo";
        public override void HandleRequest(RoyalCommon.Server.DraroTec.DraroTecRequest request, RoyalCommon.Server.DraroTec.ResponseBuilder responsebuilder)
        {
            RequirePrivilege(RoyalCommon.Server.DraroTec.PrivilegeCheck.RequiredPrivilege.DiskToolsPrivileges);
            RequestHandled(request, responsebuilder);

            bool success = false;
            bool performerror = false;
            bool includeperformanceinfo = false;
            SetAllowPerformanceQueries(RequestArgumentValue(request));

            bool newtokenonresponse = true;
            foreach (RoyalManagementEndpointModuleCommandArgument argument in Arguments)
            {
                if (argument.Name.Equals(ARGUMENT_Token))
                {
                    try
                    {
                        newtokenonresponse = Convert.ToBoolean(argument.ArgumentValue(RequestArgumentValue(request)));
                    }
                    catch (Exception) { newtokenonresponse = false; }
                }
                else if (argument.Name.Equals(MODULE_ARGUMENT_INCLUDEPERFORMANCEINFO))
                {
                    try
                    {
                        includeperformanceinfo = Convert.ToBoolean(argument.ArgumentValue(RequestArgumentValue(request)));
                    }
                    catch (Exception) { newtokenonresponse = false; continue; }
                }
            }
            HyperVData.NamespaceVersions desiredNamespaceVersion = HyperVData.NamespaceVersions.Unknown;
            if (RequestArgumentValue(request).ContainsKey(MODULE_ARGUMENT_NamespaceVersion) && RequestArgumentValue(request)[MODULE_ARGUMENT_NamespaceVersion].Equals("2016AndOlder"))
            { desiredNamespaceVersion = HyperVData.NamespaceVersions.V1; }
            else if (RequestArgumentValue(request).ContainsKey(MODULE_ARGUMENT_NamespaceVersion) && RequestArgumentValue(request)[MODULE_ARGUMENT_NamespaceVersion].Equals("2019AndNewer"))
            { desiredNamespaceVersion = HyperVData.NamespaceVersions.V2; }

            string instancefilter = string.Empty;
            if (RequestArgumentValue(request).ContainsKey(MODULE_ARGUMENT_INSTANCEFILTER) && !RequestArgumentValue(request)[MODULE_ARGUMENT_INSTANCEFILTER].Equals(string.Empty))
            { instancefilter = RequestArgumentValue(request)[MODULE_ARGUMENT_INSTANCEFILTER]; }

            responsebuilder.AddFieldDefinition(FIELD_UUID, FIELD_UUID, typeof(string), true);
            responsebuilder.AddFieldDefinition(FIELD_State, FIELD_State, typeof(string), true);
            responsebuilder.AddFieldDefinition(FIELD_HypervisorVersion, FIELD_HypervisorVersion, typeof(int), false);
            responsebuilder.AddFieldDefinition(FIELD_State_Detailed, FIELD_State_Detailed, typeof(string), true);
            responsebuilder.AddFieldDefinition(FIELD_State_Health, FIELD_State_Health, typeof(string), true);
            responsebuilder.AddFieldDefinition(FIELD_State_Configuration, FIELD_State_Configuration, typeof(string), true);
            responsebuilder.AddFieldDefinition(FIELD_Uptime, FIELD_Uptime, typeof(DateTime), true, true);
            responsebuilder.AddFieldDefinition(FIELD_ReplicationHealth_State, FIELD_ReplicationHealth_State, typeof(DateTime), true, true);
            responsebuilder.AddFieldDefinition(FIELD_ReplicationHealth_Mode, FIELD_ReplicationHealth_Mode, typeof(DateTime), true, true);
            responsebuilder.AddFieldDefinition(FIELD_NumberOfCPU, FIELD_NumberOfCPU, typeof(int), true);
            responsebuilder.AddFieldDefinition(FIELD_MemoryUsageMB, FIELD_MemoryUsageMB, typeof(string), true);
            responsebuilder.AddFieldDefinition(FIELD_AllocatedRam, FIELD_AllocatedRam, typeof(long), true);
            responsebuilder.AddFieldDefinition(FIELD_ActiveCPUPercent, FIELD_ActiveCPUPercent, typeof(long), true);
            responsebuilder.AddFieldDefinition(FIELD_Name, FIELD_Name, typeof(string), true);
            responsebuilder.AddFieldDefinition(FIELD_Networks, FIELD_Networks, typeof(string), true);

            HyperVData data = new HyperVData();
            data.Token = Token(request);
            data.Pages = RequestPages(request);
            data.Page = RequestPage(request);
            data.IncludePerfInfo = newtokenonresponse;
            data.NamespaceVersion = desiredNamespaceVersion;
            List<VM_SummaryInformation> vminformation = new List<VM_SummaryInformation>();
            string performancecouldnotbefetchedfromthecurrentnamespace = "";
            if (data.NamespaceVersion != HyperVData.NamespaceVersions.V1)
            {
                try
                {
                    data.NamespaceVersion = HyperVData.NamespaceVersions.V2;
                    retrieveAmountOfInstances2(data, request, instancefilter, CommandProvider, (int)RequestedSocketIndex(request));
                    success = true;
                    if (includeperformanceinfo)
                    {
                        vminformation = retrieveInstancePerformance2(CommandProvider, data, request, instancefilter, ref performancecouldnotbefetchedfromthecurrentnamespace);
                    }
                }
                catch (ManagementException mex)
                {
                    performerror = true;
                    if (mex.ErrorCode == ManagementStatus.InvalidNamespace)
                    {
                        data.NamespaceVersion = HyperVData.NamespaceVersions.V1;
                        responsebuilder.AddError("Command - HandleRequest - ManagementStatus.NotSupported for IMS2, fallback to IMS1." + mex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    performerror = true;
                    data.NamespaceVersion = HyperVData.NamespaceVersions.V1;
                    responsebuilder.AddError("Command - HandleRequest - ManagementStatus.NotSupported for IMS2, fallback to IMS1." + ex.ToString());
                }
            }
            if (performerror)
            {
                data.NamespaceVersion = HyperVData.NamespaceVersions.V1;
            }
            if (data.NamespaceVersion == HyperVData.NamespaceVersions.V1)
            {
                try
                {
                    retrieveAmountOfInstances2(data, request, instancefilter, CommandProvider, (int)RequestedSocketIndex(request));
                    success = true;
                    if (includeperformanceinfo)
                    {
                        vminformation = retrieveInstancePerformance2(CommandProvider, data, request, instancefilter, ref performancecouldnotbefetchedfromthecurrentnamespace);
                    }
                }
                catch (Exception ex)
                {
                    data.NamespaceVersion = HyperVData.NamespaceVersions.Unknown;
                    responsebuilder.AddError("Command - HandleRequest - in retrieval of HyperV data" + ex.ToString());
                }
            }

            if (!success)
            {
                responsebuilder.InternalProcessingError = -3;
                throw new Exception("Command - HandleRequest - " + collectErrorMessages(responsebuilder));
            }
            else
            {
                foreach (HyperVInstanceEntry entry in data.Entries)
                {
                    VM_SummaryInformation hostperformance = vminformation.FirstOrDefault(e => (e.PropertyName().Equals(entry.oneupinteger_prop1.Value.ToString())));
                    string performancestring = "";
                    if (hostperformance != null)
                    {
                        performancestring = string.Join(",", hostperformance.Cache ?? new ushort[0]);
                    }
                    responsebuilder.AddEntry(new object[] {
                    entry.name_prop.Value.ToString(),
                    entry.elementname_prop.Value.ToString(),
                    Convert.ToInt32(entry.processorcount_prop.Value),
                    entry.usagerating_prop.Value.ToString(),
                    entry.healthstate_prop.Value.ToString(),
                    entry.replicationstate_prop.Value.ToString(),
                    entry.replicationhealth_prop.Value.ToString(),
                    entry.replicationmode_prop.Value.ToString(),
                    entry.oneupintegertime_prop.Value.ToString(),
                    entry.oneupinteger_prop.Value.ToString(),
                    entry.oneupinteger_prop1.Value.ToString(),
                    (hostperformance==null?null:hostperformance.Amount),
                    (hostperformance==null?null:(long)hostperformance.Percentage),
                    performancestring,
                    Token(request),
                });
                }

                responsebuilder.AddField(MODULE_ARGUMENT_NamespaceVersion, FormatFromNamespaceVersion(data.NamespaceVersion));
                responsebuilder.AddField("PerformanceErrorMessageHandling", performancecouldnotbefetchedfromthecurrentnamespace);
                responsebuilder.AddField(FIELD_RETRIEVED_ITEMCOUNT, data.Entries.Count);

                bool performancedataavailable = false;
                if (!string.IsNullOrEmpty(instancefilter) && !string.IsNullOrEmpty(performancecouldnotbefetchedfromthecurrentnamespace))
                {
                    performancedataavailable = true;
                }
                responsebuilder.AddField("PerformanceDataAvailable", performancedataavailable.ToString());
                responsebuilder.InternalProcessingError = 0;
            }
        }
        private object performanceResults(string InstanceName, string PerformanceCounter, List<HyperVPerformance> results)
        {
            foreach (HyperVPerformance entry in results)
            {
                if (entry.VmName.ToLower().Equals(InstanceName.ToLower()) && entry.PerformanceCounter.Equals(PerformanceCounter))
                { return entry.Value; }
            }
            return "";
        }
        private string collectErrorMessages(RoyalCommon.Server.DraroTec.ResponseBuilder responsebuilder)
        {
            string errormessages = "";
            try
            {
                errormessages = string.Join("", responsebuilder.Errors.ToArray());
            }
            catch (Exception) { }
            return errormessages;
        }
        private string FormatFromNamespaceVersion(HyperVData.NamespaceVersions namespaceversion)
        {
            switch (namespaceversion)
            {
                case HyperVData.NamespaceVersions.Unknown:
                    return "";
                case HyperVData.NamespaceVersions.V1:
                    return "";
                case HyperVData.NamespaceVersions.V2:
                    return "";
                default:
                    throw new Exception("");
            }
        }
    }

    public class HyperVPerformance
    {
        public string VmName { get; set; }
        public string PerformanceCounter { get; set; }
        public string Value { get; set; }
    }
}
