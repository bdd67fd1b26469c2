/*
 * Answers the hyperv-getinstances request by listing Hyper-V virtual machines as rows of a
 * response table, optionally joined with per-VM processor and memory figures. HandleRequest reads
 * the token, performance and filter arguments and declares the columns. It then fills a HyperVData
 * object through HyperV_Helper, first against V2 unless V1 was asked for, and retries on V1 when
 * that attempt throws. Performance summaries are matched to instances by VM id, and the namespace
 * finally used is reported back in the same string form the client sends. If neither attempt
 * succeeds, the collected error texts are thrown instead of rows being returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary>
    /// Command object whose constructor registers its arguments in Arguments; HandleRequest later
    /// walks that list to read values from the request.
    /// </summary>
    public class ModuleCommand_GetInstances : RalteBexModuleCIMCommandBase
    {
        public override string Name { get { return MODULE_COMMAND_GetInstances; } }
        public ModuleCommand_GetInstances()
        {
            // All four arguments are registered with false as the third value and an empty
            // default.
            Arguments.Add(new RalteBexModuleCommandArgument(ARGUMENT_Token, false, "", true));
            Arguments.Add(new RalteBexModuleCommandArgument(MODULE_ARGUMENT_NamespaceVersion, "PSString", false, "", true));
            Arguments.Add(new RalteBexModuleCommandArgument(MODULE_ARGUMENT_INSTANCEFILTER, "PSString", false, "", true));
            Arguments.Add(new RalteBexModuleCommandArgument(MODULE_ARGUMENT_INCLUDEPERFORMANCEINFO, false, "", true));
        }
        public static readonly string MODULE_COMMAND_GetInstances = "hyperv-getinstances";
        private static readonly string ARGUMENT_Token = "token";
        public static readonly string MODULE_ARGUMENT_NamespaceVersion = "namespaceversion";
        public static readonly string MODULE_ARGUMENT_INSTANCEFILTER = "instancefilter";
        public static readonly string MODULE_ARGUMENT_INCLUDEPERFORMANCEINFO = "includeperformanceinfo";
        public override void HandleRequest(CytaTro.Server.DraroTec.DraroTecRequest request, CytaTro.Server.DraroTec.ResponseBuilder responsebuilder)
        {
            RequirePrivilege(CytaTro.Server.DraroTec.PrivilegeCheck.RequiredPrivilege.DiskToolsPrivileges);
            RequestHandled(request, responsebuilder);

            bool success = false;
            bool performerror = false;
            bool includeperformanceinfo = false;
            SetAllowPerformanceQueries(RequestArgumentValue(request));

            bool newtokenonresponse = true;
            // Only the token and includeperformanceinfo arguments are read in this loop; a value
            // that Convert.ToBoolean rejects, such as "yes", leaves the flag false rather than
            // failing the request.
            foreach (RalteBexModuleCommandArgument argument in Arguments)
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
                    catch (Exception) { includeperformanceinfo = false; continue; }
                }
            }
            // Exact, case-sensitive match: "2016AndOlder" gives V1 and "2019AndNewer" gives V2.
            // Anything else, including a missing key or "2019andnewer", stays Unknown, which the
            // code below treats like V2 first.
            HyperVData.NamespaceVersions desiredNamespaceVersion = HyperVData.NamespaceVersions.Unknown;
            if (RequestArgumentValue(request).ContainsKey(MODULE_ARGUMENT_NamespaceVersion) && RequestArgumentValue(request)[MODULE_ARGUMENT_NamespaceVersion].Equals("2016AndOlder"))
            { desiredNamespaceVersion = HyperVData.NamespaceVersions.V1; }
            else if (RequestArgumentValue(request).ContainsKey(MODULE_ARGUMENT_NamespaceVersion) && RequestArgumentValue(request)[MODULE_ARGUMENT_NamespaceVersion].Equals("2019AndNewer"))
            { desiredNamespaceVersion = HyperVData.NamespaceVersions.V2; }

            string instancefilter = string.Empty;
            // A missing or empty filter both leave instancefilter as string.Empty, so the helpers
            // receive the same value in either case.
            if (RequestArgumentValue(request).ContainsKey(MODULE_ARGUMENT_INSTANCEFILTER) && !RequestArgumentValue(request)[MODULE_ARGUMENT_INSTANCEFILTER].Equals(string.Empty))
            { instancefilter = RequestArgumentValue(request)[MODULE_ARGUMENT_INSTANCEFILTER]; }

            // Fifteen columns are declared before any row is added; each AddEntry call below
            // passes fifteen values.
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

            // data carries the paging, token and namespace choice into HyperV_Helper and receives
            // the instance list in InstanceEntries.
            HyperVData data = new HyperVData();
            data.Token = Token(request);
            data.Pages = RequestPages(request);
            data.Page = RequestPage(request);
            data.IncludePerfInfo = includeperformanceinfo;
            data.NamespaceVersion = desiredNamespaceVersion;
            List<VM_SummaryInformation> vminformation = new List<VM_SummaryInformation>();
            // Filled through the out parameter of Hyper_SummaryVM; an empty value after the call
            // is read below as performance data having been fetched.
            string performancecouldnotbefetchedfromthecurrentnamespace = "";
            // Unknown and V2 both try V2 first; the namespace is forced to V2 before the call so
            // the helper queries it explicitly.
            if (data.NamespaceVersion != HyperVData.NamespaceVersions.V1)
            {
                try
                {
                    data.NamespaceVersion = HyperVData.NamespaceVersions.V2;
                    HyperV_Helper.Hyper_InstancesVM(data, request, instancefilter, CommandProvider, (int)RequestedSocketIndex(request));
                    // success is set right after the instance query, so a later throw from
                    // Hyper_SummaryVM still counts the instances as retrieved, while the catch
                    // below still moves on to V1.
                    success = true;
                    if (includeperformanceinfo)
                    {
                        vminformation = HyperV_Helper.Hyper_SummaryVM(CommandProvider, data, request, instancefilter, out performancecouldnotbefetchedfromthecurrentnamespace);
                    }
                }
                catch (ManagementException mex)
                {
                    performerror = true;
                    // Only an InvalidNamespace code adds the fallback message, but performerror is
                    // set for every ManagementException.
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
            // Forces V1 for every failed V2 attempt, including ManagementExceptions with other
            // codes, which the catch above leaves on V2.
            if (performerror)
            {
                data.NamespaceVersion = HyperVData.NamespaceVersions.V1;
            }
            // Reached when V1 was requested or the V2 attempt threw; the same helper calls run
            // again with data now pointing at V1.
            if (data.NamespaceVersion == HyperVData.NamespaceVersions.V1)
            {
                try
                {
                    HyperV_Helper.Hyper_InstancesVM(data, request, instancefilter, CommandProvider, (int)RequestedSocketIndex(request));
                    success = true;
                    if (includeperformanceinfo)
                    {
                        vminformation = HyperV_Helper.Hyper_SummaryVM(CommandProvider, data, request, instancefilter, out performancecouldnotbefetchedfromthecurrentnamespace);
                    }
                }
                catch (Exception ex)
                {
                    // Unknown marks that no namespace worked; it is reported as "Unknown" only if
                    // success was already set by the V2 attempt.
                    data.NamespaceVersion = HyperVData.NamespaceVersions.Unknown;
                    responsebuilder.AddError("Command - HandleRequest - in retrieval of HyperV data" + ex.ToString());
                }
            }

            // -3 is set on responsebuilder before throwing, so the failure code travels with an
            // error text built from every AddError message so far.
            if (!success)
            {
                responsebuilder.InternalProcessingError = -3;
                throw new Exception("Command - HandleRequest - " + collectErrorMessages(responsebuilder));
            }
            else
            {
                foreach (HyperVInstanceEntry entry in data.InstanceEntries)
                {
                    // Performance rows are matched by an exact InstanceID equal to the VM id. With
                    // no match, or with performance not requested and vminformation empty, the
                    // memory and load cells are null and the history string is empty.
                    VM_SummaryInformation vmperformance = vminformation.FirstOrDefault(e => (e.InstanceID.Equals(entry.VmId)));
                    string performancestring = "";
                    if (vmperformance != null)
                    {
                        // The load history becomes a comma list, so {12, 40, 7} gives "12,40,7"; a
                        // null history gives an empty string.
                        performancestring = string.Join(",", vmperformance.ProcessorLoadHistory ?? new ushort[0]);
                    }
                    responsebuilder.AddEntry(new object[] {
                    entry.VmName,
                    entry.State,
                    Convert.ToInt32(entry.EnabledState),
                    entry.Health,
                    entry.OperationalStatus,
                    entry.UpTime,
                    entry.InstallDate,
                    entry.TimeOfLastStateChange,
                    entry.TimeOfLastConfigurationChange,
                    entry.ProcessId,
                    entry.VmId,
                    (vmperformance==null?null:vmperformance.AssignedMemory),
                    (vmperformance==null?null:(long)vmperformance.ProcessorLoad),
                    performancestring,
                    Token(request),
                });
                }

                // Reports the namespace finally used as "2016AndOlder", "2019AndNewer" or
                // "Unknown", the same strings accepted in the request.
                responsebuilder.AddField(MODULE_ARGUMENT_NamespaceVersion, FormatFromNamespaceVersion(data.NamespaceVersion));
                responsebuilder.AddField("PerformanceErrorMessageHandling", performancecouldnotbefetchedfromthecurrentnamespace);
                responsebuilder.AddField(FIELD_RETRIEVED_ITEMCOUNT, data.InstanceEntries.Count);

                bool performancedataavailable = false;
                // True only when performance was asked for and Hyper_SummaryVM left no message.
                // Requesting it and getting a message, or not requesting it at all, both give
                // "False".
                if (includeperformanceinfo && string.IsNullOrEmpty(performancecouldnotbefetchedfromthecurrentnamespace))
                {
                    performancedataavailable = true;
                }
                responsebuilder.AddField("PerformanceDataAvailable", performancedataavailable.ToString());
                responsebuilder.InternalProcessingError = 0;
            }
        }
        /// <summary>
        /// Returns the Value of the first result whose VmName matches InstanceName ignoring case
        /// (via ToLower) and whose counter name matches exactly. With no match it returns an empty
        /// string rather than null.
        /// </summary>
        private object performanceResults(string InstanceName, string PerformanceCounter, List<HyperVPerformance> results)
        {
            foreach (HyperVPerformance entry in results)
            {
                if (entry.VmName.ToLower().Equals(InstanceName.ToLower()) && entry.PerformanceCounter.Equals(PerformanceCounter))
                { return entry.Value; }
            }
            return "";
        }
        /// <summary>
        /// Joins every error with no separator; if reading Errors throws, an empty string is
        /// returned so that building the exception message cannot itself fail.
        /// </summary>
        private string collectErrorMessages(CytaTro.Server.DraroTec.ResponseBuilder responsebuilder)
        {
            string errormessages = "";
            try
            {
                errormessages = string.Join("", responsebuilder.Errors.ToArray());
            }
            catch (Exception) { }
            return errormessages;
        }
        /// <summary>
        /// Inverse of the request parsing in HandleRequest; any value outside the three known
        /// members throws.
        /// </summary>
        private string FormatFromNamespaceVersion(HyperVData.NamespaceVersions namespaceversion)
        {
            switch (namespaceversion)
            {
                case HyperVData.NamespaceVersions.Unknown:
                    return "Unknown";
                case HyperVData.NamespaceVersions.V1:
                    return "2016AndOlder";
                case HyperVData.NamespaceVersions.V2:
                    return "2019AndNewer";
                default:
                    throw new Exception("");
            }
        }
    }
}
