/*
 * Implements the GetVMInstances command, which lists Hyper-V virtual machines on a target host,
 * optionally with performance details, and writes them to the response cache. HandleRequest parses
 * the options and queries the WMI v2 virtualization namespace first unless V1 is requested,
 * falling back to V1 after any v2 exception. Instances are read afterwards from the shared
 * HyperVData object. When performance information is requested, a second query returns summaries
 * that are matched to those instances by element name. On success one cache line per instance is
 * written with the namespace used, the performance log and the instance count; otherwise an error
 * code is set and an exception thrown.
 */
using RoyalCommon.Server.DraroTec;
using RoyalCommon.Utils;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Principal;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /***
     * 
     * Get HyperV Instance Performance Information on WMIv1 and WMIv2.
     * 
     */

    public class ModuleCommand_GetInstances : RoyalManagementEndpointModuleCIMCommandBase
    {
        /// <summary>
        /// Command name returned by Name.
        /// </summary>
        public static readonly string MODULE_COMMAND_GetInstances = "GetVMInstances";

        private static readonly string BOOLN_CASESENSITIVE = "CaseSensitive";

        /// <summary>
        /// Request key for the namespace choice, and cache key for the namespace actually used.
        /// </summary>
        public static readonly string MODULE_ARGUMENT_NamespaceVersion = "NamespaceVersion";
        /// <summary>
        /// Request key for an optional VM filter; an empty value is treated like an absent one.
        /// </summary>
        public static readonly string MODULE_ARGUMENT_INSTANCEFILTER = "InstanceFilter";
        /// <summary>
        /// Option name for the flag that adds the performance summary query after each successful
        /// instance query.
        /// </summary>
        public static readonly string MODULE_ARGUMENT_INCLUDEPERFORMANCEINFO = "PerformanceInfomation";

        public override string Name
        {
            get
            {
                return MODULE_COMMAND_GetInstances;
            }
        }

        /// <summary>
        /// Registers the four accepted options: case sensitivity, namespace version, instance
        /// filter and the performance flag.
        /// </summary>
        public ModuleCommand_GetInstances()
        {
            Options.Add(new RoyalManagementEndpointModuleCommandArgument(BOOLN_CASESENSITIVE, false, "Set to true it the VM Name search is too be case sensitive", true));

            Options.Add(new RoyalManagementEndpointModuleCommandArgument(MODULE_ARGUMENT_NamespaceVersion, "Use V1 or V2" + " | Check if only one is supported on the hypervisor. (Optional)", false, "", true));
            Options.Add(new RoyalManagementEndpointModuleCommandArgument(MODULE_ARGUMENT_INSTANCEFILTER, "Fetches Information on specific VM (Optional)", false, "",true));

            Options.Add(new RoyalManagementEndpointModuleCommandArgument(MODULE_ARGUMENT_INCLUDEPERFORMANCEINFO, false, "", true));
        }
        /// <summary>
        /// Checks security, parses options, runs the instance query and the optional performance
        /// query against v2 and then v1 as needed, and merges the results into cache lines.
        /// </summary>
        public override void HandleRequest(DraroTecRequest request, ResponseBuilder builder)
        {
            if (!RoyalModuleSecurityEnforcer.Check())
            {
                throw RoyalModuleSecurityEnforcer.CreateSecurityException();
            }

            PreauthorizeSecurityToken(this, request, builder);

            bool succeeded = false;
            bool failedOnV2 = false;

            // perfInfo stays false unless the option converts to true; a conversion error also
            // yields false.
            bool perfInfo = false;
            Arguments = GetAppliedArugmentValues(request);

            // Defaults to true when the option is absent; a value that cannot be converted gives
            // false, not the default.
            bool default_casesensitive = true;
            foreach (RoyalManagementEndpointModuleCommandArgument argument in this.Options)
            {
                if (argument.Name.Equals(BOOLN_CASESENSITIVE))
                {
                    try
                    {
                        default_casesensitive = Convert.ToBoolean(argument.RequestValue(request));
                        continue;
                    }
                    catch
                    {
                        default_casesensitive = false;
                        continue;
                    }
                }

                if (argument.Name.Equals(MODULE_ARGUMENT_INCLUDEPERFORMANCEINFO))
                {
                    try
                    {
                        perfInfo = Convert.ToBoolean(argument.RequestValue(request));
                        continue;
                    }
                    catch
                    {
                        perfInfo = false;
                        continue;
                    }
                }
            }

            // Namespace version selection
            HyperVData.NamespaceVersions nsversion = HyperVData.NamespaceVersions.Unknown;
            // Only the exact, case-sensitive strings V1 and V2 select a version; anything else,
            // including a missing key, stays Unknown and is tried as v2 first.
            if (request.ContainsKey(MODULE_ARGUMENT_NamespaceVersion) && request[MODULE_ARGUMENT_NamespaceVersion].Equals("V1"))
            {
                nsversion = HyperVData.NamespaceVersions.V1;
            }
            else if (request.ContainsKey(MODULE_ARGUMENT_NamespaceVersion) && request[MODULE_ARGUMENT_NamespaceVersion].Equals("V2"))
            {
                nsversion = HyperVData.NamespaceVersions.V2;
            }

            string arg_Filter = string.Empty;
            // The filter is copied only when present and non-empty, so an empty value leaves
            // arg_Filter as string.Empty.
            if (request.ContainsKey(MODULE_ARGUMENT_INSTANCEFILTER) && !request[MODULE_ARGUMENT_INSTANCEFILTER].Equals(string.Empty))
            {
                arg_Filter = request[MODULE_ARGUMENT_INSTANCEFILTER];
            }

            builder.DefineOption("Enabled", "Enabled", typeof(string), allowWildcardSearch: true);
            builder.DefineOption("Description", "Description", typeof(string), allowWildcardSearch: true);
            builder.DefineOption("Index", "Index", typeof(int), allowWildcardSearch: false);
            builder.DefineOption("VMName", "VMName", typeof(string), allowWildcardSearch: true);
            builder.DefineOption("ReplicaServerName", "Replica Server Name", typeof(string), allowWildcardSearch: true);
            builder.DefineOption("ReplicaState", "ReplicaState", typeof(string), allowWildcardSearch: true);

            // The three date columns are typed DateTime and are the only ones defined with
            // drawingVector set.
            builder.DefineOption("createdate", "Create Date", typeof(DateTime),allowWildcardSearch:true, drawingVector:true);
            builder.DefineOption("modifydate", "Modify Date", typeof(DateTime), allowWildcardSearch: true, drawingVector: true);
            builder.DefineOption("processingtime", "Processing Time", typeof(DateTime), allowWildcardSearch: true, drawingVector: true);

            builder.DefineOption("ServiceType", "Service Type", typeof(int), allowWildcardSearch: true);
            builder.DefineOption("OperatinSystem", "Operatin System", typeof(string), allowWildcardSearch: true);
            builder.DefineOption("AssignedMemory", "AssignedMemory", typeof(long), allowWildcardSearch: true);
            builder.DefineOption("PriorityWeight", "PriorityWeight", typeof(long), allowWildcardSearch: true);
            builder.DefineOption("ManagementServerName", "ManagementServerName", typeof(string), allowWildcardSearch: true);
            builder.DefineOption("OperationalState", "OperationalState", typeof(string), allowWildcardSearch: true);

            // HyperVData holds the requesting user, credentials, target host and namespace version
            // for both attempts; its Instances list is read when building the output.
            HyperVData data = new HyperVData();
            data.addPushCmd(request.RequestingUser);
            data.SetUsernameAndPassword(request.Username, request.Password);
            data.SetTargetHost(request.TargetHost);
            data.UsePreferredNameSpace(default_casesensitive);
            data.NamespaceVersion = nsversion;
            // Starts empty so that, without performance info, every lookup below finds no summary.
            List<VM_SummaryInformation> instances = new List<VM_SummaryInformation>();

            // Filled by reference by the performance query; stays empty when performance info is
            // not requested.
            string performanceLog = "";

            // Skipped only for an explicit V1 request; Unknown and V2 both try the v2 namespace
            // first.
            if (data.NamespaceVersion != HyperVData.NamespaceVersions.V1)
            {
                try
                {
                    data.NamespaceVersion = HyperVData.NamespaceVersions.V2;

                    // CIM Enumeration object retrieval
                    int t = PrepareQuery_GetInstances(data, request, arg_Filter, CommandProvider, (int)request.HttpRequestTimeout);
                    // succeeded is set before the performance query runs, so an exception from
                    // that query still leaves it true while also triggering the v1 attempt.
                    succeeded = true;

                    if (perfInfo)
                    {
                        instances = PrepareQuery_Get_PerformanceCounters(CommandProvider, data, request, arg_Filter, ref performanceLog);
                    }
                }
                catch (ManagementException res)
                {
                    // Every ManagementException marks v2 as failed; only the invalid-namespace
                    // code writes a log entry.
                    failedOnV2 = true;
                    if (res.ErrorCode == ManagementStatus.InvalidNamespace)
                    {
                        data.NamespaceVersion = HyperVData.NamespaceVersions.V1;
                        builder.AddProcessingLog("[V2 Namespace Overfligth]", GenerateErrorMessage(res));
                    }
                }
                catch (Exception res) {
                    failedOnV2 = true;
                    data.NamespaceVersion = HyperVData.NamespaceVersions.V1;
                    builder.AddProcessingLog("[ERR V2: Reset V1]", GenerateErrorMessage(res));
                }
            }

            // Reset selection from V2 to V1
            if (failedOnV2)
            {
                // Forces the v1 attempt after any v2 failure, whichever catch block ran.
                data.NamespaceVersion = HyperVData.NamespaceVersions.V1;
            }

            // Failed on V2 and a namespace is undefined try V1
            if (data.NamespaceVersion == HyperVData.NamespaceVersions.V1)
            {
                // Runs after an explicit V1 request or a v2 failure; after a v2 success the
                // version is still V2 and this block is skipped. A v1 failure resets the version
                // to Unknown, which is reported as "dont care" if succeeded was already true.
                try
                {
                  
                    // CIM Enumeration object retrieval
                    PrepareQuery_GetInstances(data, request, arg_Filter,this.CommandProvider, (int)request.HttpRequestTimeout);
                    succeeded = true;

                    if (perfInfo)
                    {
                        instances = PrepareQuery_Get_PerformanceCounters(CommandProvider, data, request, arg_Filter, ref performanceLog);
                    }
                }
                catch (Exception res) {
                    data.NamespaceVersion = HyperVData.NamespaceVersions.Unknown;
                    builder.AddProcessingLog("[ERR V1]", GenerateErrorMessage(res));
                }
            }

            if (succeeded)
            {
                // Each instance is paired with the first summary whose ElementName matches exactly
                // and case-sensitively; without a match, memory and priority are null and the
                // operational state is empty.
                foreach (HyperVInstanceEntry entry in data.Instances)
                {
                    VM_SummaryInformation summary = instances.FirstOrDefault(s => s.ElementName.Equals(entry.ElementName));

                    string operationalState = "";
                    if (summary != null)
                    {
                        // Status codes are joined with commas, e.g. {2, 32768} gives "2, 32768"; a
                        // null array yields an empty string.
                        operationalState = string.Join(", ", summary.OperationalStatus ?? new ushort[0]);
                    }

                    builder.AddCacheLine(
                        entry.Enabled,
                        entry.Description,
                        entry.Index,
                        entry.VMName,
                        entry.ReplicaServerName,
                        entry.ReplicaState,
                        entry.CreateDate,
                        entry.ModifyDate,
                        entry.ProcessingTime,
                        entry.ServiceType,
                        entry.ElementName,
                        summary != null ? summary.AssignedMemory : (long?)null,
                        summary != null ? (long)summary.PriorityWeight : (long?)null,
                        operationalState,
                        request.RequestingUser);
                }

                builder.AppendCacheItem(MODULE_ARGUMENT_NamespaceVersion, GetRunAsIdentifier(data.NamespaceVersion));
                builder.AppendCacheItem("PerformanceInfo", performanceLog);

                // Reports the number of instances read, e.g. 3 when data.Instances holds three
                // entries.
                builder.AppendCacheItem(CACHE_ACTIVATED_INSTANCE_COUNT, data.Instances.Count);

                // True only when both TargetHost and Username differ from the empty string; a null
                // value also counts as different.
                bool group = ((request.TargetHost != string.Empty) && (request.Username != string.Empty));
                builder.AppendCacheItem("group", group.ToString());

                builder.ExitCode = RoyalManagementEndpointProtocolExitCodes.RP_ERR_OK;

                return;
            }


            // Reached only when neither attempt set succeeded; the text from TargetHostErrorState
            // is appended to the exception message.
            builder.ExitCode = RoyalManagementEndpointProtocolExitCodes.RP_ERR_CIM_ERR;
            string _error = TargetHostErrorState(this, builder);
            throw new Exception("GetVMInstances: Processing Error - Cannot process command for target objects. (" + _error);
        }

             
        /// <summary>
        /// Linear search for the first entry whose VM name matches while ignoring case (via
        /// ToLower) and whose counter identifier matches exactly; returns its Value, or an empty
        /// string when nothing matches or the list is empty.
        /// </summary>
        private object _Check_Performancecounters(string VM, string ident, List<HyperVPerformance> performanceCounters)
        {
            foreach(HyperVPerformance performanceCounter in performanceCounters)
            {
                if (performanceCounter.VmName.ToLower().Equals(VM.ToLower()) &&
                    performanceCounter.PerformanceCounter.Equals(ident))
                {
                    return performanceCounter.Value;
                }
            }

            return "";
        }
      
        
        /// <summary>
        /// Returns the request's TargetHost formatted as text; if reading it throws, an empty
        /// string is returned instead.
        /// </summary>
        private string Host_NetBIOS_Name(ResponseBuilder builder)
        {
            
            string res = "";
            
            try
            {
                res = string.Format("{0}", builder.Request.TargetHost);
            }
            catch (Exception) { }
            return res;
        }

        /// <summary>
        /// Maps the namespace version to the WMI namespace path reported in the cache; Unknown
        /// yields the placeholder "dont care" and any other enum value throws.
        /// </summary>
        private string GetRunAsIdentifier(HyperVData.NamespaceVersions nsv)
        {
            switch (nsv)
            {
                case HyperVData.NamespaceVersions.Unknown: { return "dont care"; }

                case HyperVData.NamespaceVersions.V1: { return "root/virtualization"; }
                case HyperVData.NamespaceVersions.V2: { return "root/virtualization/v2" ; }
            }

            throw new Exception("Undefined Severity Version");
        }

    }
}
