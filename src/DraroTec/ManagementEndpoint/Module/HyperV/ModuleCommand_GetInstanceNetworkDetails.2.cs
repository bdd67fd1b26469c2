/*
 * Implements the GetVMNetworkDetails command, which lists the network adapters of Hyper-V virtual
 * machines on a target host and writes them to the response cache. HandleRequest reads the options
 * and tries the WMI v2 virtualization namespace first unless V1 was asked for. It falls back to V1
 * whenever the v2 attempt throws. The chosen version travels in the shared HyperVData object,
 * whose NamespaceVersion changes as each attempt fails or succeeds. On success one cache line per
 * adapter is written along with the namespace used; otherwise an error exit code is set and an
 * exception is thrown.
 */
using RoyalCommon.Server.DraroTec;
using RoyalCommon.Utils;
using DraroTec.ManagementEndpoint.Server;

using System;
using System.Collections.Generic;
using System.Management;
using System.Net.Mime;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /***
     * 
     * Get HyperV Instance Network Information on WMIv1 and WMIv2.
     * 
     */

    public class ModuleCommand_GetInstanceNetworkDetails : RoyalManagementEndpointModuleCIMCommandBase
    {
        /// <summary>
        /// Command name returned by Name; PrepareQuery_GetPerformanceCounters also sends it as the
        /// COMMAND value of its forwarded request.
        /// </summary>
        public static readonly string MODULE_COMMAND_GetInstances = "GetVMNetworkDetails";

        /// <summary>
        /// Option name for the boolean read in HandleRequest; its parsed value is passed to
        /// UsePreferredNameSpace.
        /// </summary>
        private static readonly string BOOLN_CASESENSITIVE = "CaseSensitive";

        /// <summary>
        /// Request key holding the namespace choice, where only the exact strings V1 and V2 are
        /// recognised; also the cache key under which the namespace actually used is returned.
        /// </summary>
        public static readonly string MODULE_ARGUMENT_NamespaceVersion = "NamespaceVersion";
        /// <summary>
        /// Request key for an optional instance ID handed to the network query; it stays empty when
        /// absent or unreadable.
        /// </summary>
        public static readonly string MODULE_ARGUMENT_VMID = "VMID";

        public override string Name
        {
            get
            {
                return MODULE_COMMAND_GetInstances;
            }
        }

        /// <summary>
        /// Registers the three options this command accepts: the case-sensitivity flag, the
        /// namespace version and the VM ID.
        /// </summary>
        public ModuleCommand_GetInstanceNetworkDetails()
        {
            Options.Add(new RoyalManagementEndpointModuleCommandArgument(BOOLN_CASESENSITIVE, false, "Set to true it the VM Name search is too be case sensitive", true));

            Options.Add(new RoyalManagementEndpointModuleCommandArgument(MODULE_ARGUMENT_NamespaceVersion, "Use V1 or V2| Check if only one is supported on the hypervisor. (Optional)", false, "",true));
            Options.Add(new RoyalManagementEndpointModuleCommandArgument(MODULE_ARGUMENT_VMID, "Optional to ask for single InstanceID", false, "", true));

        }
        /// <summary>
        /// Checks security, parses options, runs the network query against v2 and then v1 as
        /// needed, and turns the result into cache lines or an error.
        /// </summary>
        public override void HandleRequest(DraroTecRequest request, ResponseBuilder builder)
        {
            if (!RoyalModuleSecurityEnforcer.Check())
            {
                throw RoyalModuleSecurityEnforcer.CreateSecurityException();
            }

            PreauthorizeSecurityToken(this, request, builder);

            // succeeded is set only after a query returns without throwing; failedOnV2 forces the
            // v1 attempt below.
            bool succeeded = false;
            bool failedOnV2 = false;

            Arguments = GetAppliedArugmentValues(request);

            string arg_InstanceID = "";
            // Defaults to true when the option is not in the list; if reading or converting its
            // value throws, it becomes false rather than keeping the default.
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

                // A failure while reading the VM ID is swallowed, so the query still runs with an
                // empty ID.
                if (argument.Name.Equals(MODULE_ARGUMENT_VMID))
                {
                    try
                    {
                        arg_InstanceID = argument.RequestValue(request);
                    }
                    catch { }
                    continue;
                }

            }

            // Namespace version selection
            HyperVData.NamespaceVersions nsversion = HyperVData.NamespaceVersions.Unknown;
            // The comparison is exact and case-sensitive: "v2" or a missing key leaves the version
            // Unknown, which is handled like V2 and tried first.
            if (request.ContainsKey(MODULE_ARGUMENT_NamespaceVersion) && request[MODULE_ARGUMENT_NamespaceVersion].Equals("V1"))
            {
                nsversion = HyperVData.NamespaceVersions.V1;
            }
            else if (request.ContainsKey(MODULE_ARGUMENT_NamespaceVersion) && request[MODULE_ARGUMENT_NamespaceVersion].Equals("V2"))
            {
                nsversion = HyperVData.NamespaceVersions.V2;
            }

            // Preparing the response
            builder.DefineOption("Enabled", "Enabled", typeof(string), allowWildcardSearch: true);
            builder.DefineOption("Description", "Description", typeof(string), allowWildcardSearch: true);
            builder.DefineOption("VMName", "VMName", typeof(string), allowWildcardSearch: true);
            builder.DefineOption("NicName", "NicName", typeof(string), allowWildcardSearch: true);
            builder.DefineOption("MACAddress", "MACAddress", typeof(string), allowWildcardSearch: true);
            builder.DefineOption("NicGuid", "NicGuid", typeof(string), allowWildcardSearch: true);

            builder.DefineOption("StorageLocation", "StorageLocation", typeof(string), allowWildcardSearch: true);


            // HyperVData carries the requesting user, credentials, target host and namespace
            // version shared by both query attempts.
            HyperVData data = new HyperVData();
            data.addPushCmd(request.RequestingUser);
            data.SetUsernameAndPassword(request.Username, request.Password);
            data.SetTargetHost(request.TargetHost);
            data.UsePreferredNameSpace(default_casesensitive);
            data.NamespaceVersion = nsversion;

            List<VM_NetworkInformation> t = null;

            // Skipped only when V1 was requested explicitly; Unknown and V2 both start with the v2
            // namespace.
            if (data.NamespaceVersion != HyperVData.NamespaceVersions.V1)
            {
                try
                {
                    data.NamespaceVersion = HyperVData.NamespaceVersions.V2;

                    // CIM Enumeration object retrieval
                    t = PrepareQuery_GetInstances_Network(data, request, arg_InstanceID, this.CommandProvider);

                    succeeded = true;
                }
                catch (ManagementException res)
                {
                    // Any ManagementException marks v2 as failed, but only the invalid-namespace
                    // code writes a log entry; other codes still move on to v1 without one.
                    failedOnV2 = true;
                    if (res.ErrorCode == ManagementStatus.InvalidNamespace)
                    {
                        data.NamespaceVersion = HyperVData.NamespaceVersions.V1;
                        builder.AddProcessingLog("[V2 Namespace Overfligth] NamespaceCustomName", GenerateErrorMessage(res));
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
                // Makes sure the v1 attempt runs after any v2 failure, whichever catch block
                // handled it.
                data.NamespaceVersion = HyperVData.NamespaceVersions.V1;
            }

            // Failed on V2 and a namespace is undefined try V1
            if (data.NamespaceVersion == HyperVData.NamespaceVersions.V1)
            {
                // Runs when V1 was requested or v2 failed; after a v2 success the version is still
                // V2 and this block is skipped. A v1 failure sets the version back to Unknown and
                // leaves succeeded false.
                try
                {
                    
                    // CIM Enumeration object retrieval
                    t = PrepareQuery_GetInstances_Network(data, request, arg_InstanceID, this.CommandProvider);

                    succeeded = true;
                }
                catch (Exception res) {
                    data.NamespaceVersion = HyperVData.NamespaceVersions.Unknown;
                    builder.AddProcessingLog("[ERR V1]", GenerateErrorMessage(res));
                }
            }

            if (succeeded)
            {
                foreach (VM_NetworkInformation i in t)
                {
                    // Enabled and Description are written as empty strings, and the requesting
                    // user is passed as the last value of each line.
                    builder.AddCacheLine("", "", i.VMName, i.NicName, i.MACAddress, i.NicGuid, request.RequestingUser);
                }

                // Records the namespace path used, e.g. root/virtualization/v2 after a v2 success.
                builder.AppendCacheItem(MODULE_ARGUMENT_NamespaceVersion, GetRunAsIdentifier(data.NamespaceVersion));

                // The activated-instance count is written as a fixed 1, whatever the number of
                // adapters returned.
                builder.AppendCacheItem(CACHE_ACTIVATED_INSTANCE_COUNT, 1);

                // True only when both TargetHost and Username differ from the empty string; a null
                // value also counts as different.
                bool group = ((request.TargetHost != string.Empty) && (request.Username != string.Empty));
                builder.AppendCacheItem("group", group.ToString());

                builder.ExitCode = RoyalManagementEndpointProtocolExitCodes.RP_ERR_OK;

                return;
            }

            // Reached only when neither attempt succeeded; the text from TargetHostErrorState is
            // appended to the exception message.
            builder.ExitCode = RoyalManagementEndpointProtocolExitCodes.RP_ERR_CIM_ERR;
            string _error = TargetHostErrorState(this, builder);
            throw new Exception("GetVMNetworkDetails: Processing Error - Cannot process command for target objects. (" + _error);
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


        /// <summary>
        /// Forwards a copy of the request to the service and returns one HyperVPerformance per
        /// result row.
        /// </summary>
        List<HyperVPerformance> PrepareQuery_GetPerformanceCounters(string namespacePrefix_root, DraroTecRequest request)
        {
            string targetNamespace = namespacePrefix_root;
            // With a prefix of root the namespace becomes root\HyperVPerformance.
            targetNamespace = targetNamespace + "\\HyperVPerformance";


            // The new request copies credentials, timeout, target host and port and the accounting
            // fields from the caller's request, so the forwarded query runs with the same
            // identity.
            DraroTecRequest WSSrequest = new DraroTecRequest();

            WSSrequest.Add(RoyalSDK.MGL_RSDK_REQ_USERNAME, request[RoyalSDK.MGL_RSDK_REQ_USERNAME]);
            WSSrequest.Add(RoyalSDK.MGL_RSDK_REQ_PASSWORD, request[RoyalSDK.MGL_RSDK_REQ_PASSWORD]);
            WSSrequest.Add(RoyalSDK.MGL_RSDK_REQ_TIMEOUT, request[RoyalSDK.MGL_RSDK_REQ_TIMEOUT]);
            WSSrequest.Add(RoyalSDK.MGL_RSDK_REQ_TARGETHOST, request[RoyalSDK.MGL_RSDK_REQ_TARGETHOST]);
            WSSrequest.Add(RoyalSDK.MGL_RSDK_REQ_TARGETPORT, request[RoyalSDK.MGL_RSDK_REQ_TARGETPORT]);
            WSSrequest.RequestingUser = request.RequestingUser;
            WSSrequest.Staff = request.Staff;
            WSSrequest.Merchant = request.Merchant;
            WSSrequest.Department = request.Department;
            WSSrequest.Category = request.Category;
            WSSrequest.Customer = request.Customer;
            WSSrequest.BillingMethod = request.BillingMethod;
            WSSrequest.Password = request.Password;

            string map = (targetNamespace + "@TargetNamespace@");
            // Backslashes are doubled before single quotes are escaped, so the backslash added for
            // a quote is not doubled again. Example: root\HyperVPerformance@TargetNamespace@
            // appears as root\\HyperVPerformance@TargetNamespace@ inside the quoted WQL literal.
            string wqlstring = ("SELECT InstanceID, Elementname,Caption, Description from Win32_PerfRawData_NvspInstances_HyperVVirtualSwitch WHERE id = '" + map.Replace("\\", "\\\\").Replace("'", "\\'") + "'");

            WSSrequest.Add("CONTENTTYPE", MediaTypeNames.Application.Octet);
            WSSrequest.Add("COMMAND", MODULE_COMMAND_GetInstances);
            WSSrequest.Add(MODULE_ARGUMENT_WQL_STATEMENT, wqlstring);


            BradeVanServiceImpl postQ = new BradeVanServiceImpl();

            List<HyperVPerformance> ret = new List<HyperVPerformance>();
            DraroTecResponse WSSresponse = new DraroTecResponse();

            // A null response becomes an exception. Otherwise columns 0, 1 and 2 of each row give
            // the VM name, counter identifier and value, with null cells mapped to empty strings;
            // HostName, VmId and HyperThreadingSetting are left unset.
            DraroTecSingleResponse RPCResponse = postQ.Cmdlet_GetInstances(WSSrequest, WSSresponse);
            if (RPCResponse != null)
            {
                foreach (RUDataRow entry in RPCResponse.data.Table(INSTANCE_QUERY_RESULTDATASET_NAME).Rows)
                {
                    HyperVPerformance add = new HyperVPerformance();
                    add.VmName = entry[0]?.ToString() ?? "";
                    add.PerformanceCounter = entry[1]?.ToString() ?? "";
                    add.Value = entry[2]?.ToString() ?? "";
                    ret.Add(add);
                }
            }
            else {
                throw new Exception("Failed to axuire network information via Cmdlet");
            }
            return ret;
        }
    }
}
