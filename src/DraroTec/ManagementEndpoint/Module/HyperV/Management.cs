/*
 * Reads Hyper-V host and virtual machine data over either WMI (System.Management, Windows only) or
 * a CIM session, and turns the returned instances into HyperVInstanceEntry, VM_SummaryInformation
 * and VM_NetworkInformation objects. Each public operation has a dispatcher that picks the CIM
 * variant when a marker argument equals ".cimmode" or the environment helper reports Linux, and
 * the WMI variant otherwise; the WMI variants throw PlatformNotSupportedException on any platform
 * other than Windows. All variants pick their namespace from hyperVData.NamespaceVersion. The VM
 * list built by ListAllVirtualMachines is later enriched in place by BuildAdditionalVMDetails,
 * which matches entries by name through FindVM, so the list has to exist first. Shared static
 * helpers turn numeric codes, feature arrays and DMTF date strings into display values.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Management.Infrastructure;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary>
    /// Class for connection of different enviorments from our side and Hyper-V
    /// </summary>
    internal class Management
    {
        // Namespace for host
        static readonly string WmiNamespaceV1 = @"root\cimv2";
        /// <summary>
        /// Every method picks this namespace when hyperVData.NamespaceVersion is V2 and
        /// WmiNamespaceV1 otherwise; the CIM variants also append request.ComputerName directly to
        /// the chosen text.
        /// </summary>
        static readonly string WmiNamespaceV2 = @"root\virtualization\v2";

        /// <summary>
        /// Passed unchanged as the query text to both QueryInstances (CIM) and ObjectQuery (WMI) in
        /// the instance listing methods.
        /// </summary>
        static readonly string showHyperVServers = @"\root\virtualization2\Msvm_VirtualSystemManagementServiceSettingData";

        /// <summary>
        /// Kept as a complete WQL statement that ends on its where clause, because both VM listing
        /// methods append " and ElementName = ..." to it when a VM name is given.
        /// </summary>
        static readonly string showAllVMs = "select * from Msvm_ComputerSystem where Caption = \"Virtual Machine\"";

        /// <summary>
        /// Shared by the WMI and CIM network detail builders, so one query feeds both paths;
        /// filtering by VM name happens afterwards on each row, not in the query.
        /// </summary>
        static readonly string showNetworkAdapters = "select * from Msvm_GuestNetworkAdapterConfiguration";

        /// <summary>
        /// Connects to HyperV server and list all existing of them
        /// </summary>
        /// <param name="hyperVData">Object for storing and cashing HyperV</param>
        /// <param name="request">Client object</param>
        /// <param name="instance_name">Optional name of the instance to list</param>
        /// <param name="mode">Connection mode, ".cimmode" forces CIM</param>
        /// <param name="max_count">Maximum number of servers to add, 0 for no limit</param>
        /// <returns></returns>
        static public int ListHyperVInstances(HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, string instance_name, string mode, int max_count)
        {
            // The mode string is compared exactly, so only the literal ".cimmode" forces CIM; on
            // Linux CIM is used whatever mode holds, because the WMI variant throws there.
            if (mode == ".cimmode" || ServerEnviormentHelper.IsLinuxEnviorment())
            {
                // In case when we working on Linux or CIM mode is enabled
                return ListHyperVInstancesCIM(hyperVData, request, instance_name, max_count);
            }

            // The WMI path returns the number of entries it added to hyperVData.Instances.
            return ListHyperVInstancesWMI(hyperVData, request, instance_name, max_count);
        }

        /// <summary>
        /// Lists the Hyper-V instances via CIM and stores them in the HyperV data
        /// </summary>
        /// <param name="hyperVData">A Object</param>
        /// <param name="request">A Client object</param>
        /// <param name="instance_name">Name of the server</param>
        /// <param name="max_count">Maximum number of servers to add, 0 for no limit</param>
        /// <returns></returns>
        static public int ListHyperVInstancesCIM(HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, string instance_name, int max_count)
        {
            // The namespace text is the chosen WMI namespace with request.ComputerName appended
            // with no separator between them.
            string cimNamespace = (hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? WmiNamespaceV2 : WmiNamespaceV1) + request.ComputerName;
            // Session and query come from WmiConnectionHelper; the session is not disposed here,
            // and enumInstances is walked only once by the loop below.
            CimSession cimSession = WmiConnectionHelper.GetCimSession(request);
            IEnumerable<CimInstance> enumInstances = WmiConnectionHelper.QueryInstances(cimSession, cimNamespace, showHyperVServers);

            // we_sendet is compared against max_count in the loop; zaehler counts both
            // skipped and added instances and is also the return value.
            int we_sendet = 0;
            int zaehler = 0;
            string server = String.Empty;
            foreach (CimInstance cimInstance in enumInstances)
            {
                // With a nonzero request.Limit, the first Limit instances are skipped as an
                // offset. Example: Limit 3 skips instances 1 to 3 (zaehler goes 1, 2, 3) and
                // starts adding from the fourth. Limit 0 skips nothing.
                if (request.Limit != 0 && zaehler < request.Limit)
                {
                    zaehler++;
                    continue;
                }
                // Stops the loop when max_count is nonzero and we_sendet has reached it.
                if (max_count != 0 && we_sendet >= max_count)
                {
                    break;
                }

                // A null Name becomes an empty string; any other Name is upper-cased, so later
                // comparisons and the stored entry.Name are in upper case.
                server = cimInstance.CimInstanceProperties["Name"].Value == null ? String.Empty : cimInstance.CimInstanceProperties["Name"].Value.ToString().ToUpper();
                // Compared case-sensitively with the raw Caption, so an instance whose upper-cased
                // Name equals its Caption is left out; a null Caption throws here and ends the
                // method.
                if (server == cimInstance.CimInstanceProperties["Caption"].Value.ToString())
                {
                    // The host itself is not listed
                    continue;
                }
                // A non-empty instance_name restricts the listing to one name, compared with
                // CurrentCultureIgnoreCase; an empty or null instance_name lets every remaining
                // instance through.
                if (!String.IsNullOrEmpty(instance_name) && !String.Equals(instance_name.ToUpper(), server, StringComparison.CurrentCultureIgnoreCase))
                {
                    continue;
                }

                // Hyper-V
                string Caption = cimInstance.CimInstanceProperties["Caption"].Value.ToString();
                // The same Architecture value is parsed twice: once into display text through
                // GetEnabledState and once as the raw ushort kept in EnabledStateValue.
                string enabled_state_text = GetEnabledState(Convert.ToUInt16(cimInstance.CimInstanceProperties["Architecture"].Value.ToString()));
                ushort enabled_state = Convert.ToUInt16(cimInstance.CimInstanceProperties["Architecture"].Value.ToString());
                string health_state = GetHealthState(Convert.ToUInt16(cimInstance.CimInstanceProperties["CurrentTimeZone"].Value.ToString()));
                // GetServerFeatures reads at most the first two codes of this array and turns them
                // into a comma-terminated text stored as OperationalStatus.
                string serverfeatures = GetServerFeatures((ushort[])cimInstance.CimInstanceProperties["EnabledDefault"].Value);

                // Uptime is empty when the value is missing or zero; otherwise it is formatted as
                // days.hours:minutes:seconds. Example: 90061000 ms gives "1.01:01:01".
                string up_time = cimInstance.CimInstanceProperties["OnTimeInMilliseconds"].Value != null && Convert.ToUInt64(cimInstance.CimInstanceProperties["OnTimeInMilliseconds"].Value.ToString()) != 0
                    ? TimeSpan.FromMilliseconds(Convert.ToUInt64(cimInstance.CimInstanceProperties["OnTimeInMilliseconds"].Value.ToString())).ToString(@"d\.hh\:mm\:ss")
                    : String.Empty;

                // CIM returns these properties as objects, so TimelineFromObject is used instead
                // of the DMTF string parser; a non-null value that is not a DateTime gives
                // DateTime.MinValue, not null.
                DateTime? LastSystemChange = cimInstance.CimInstanceProperties["LastSystemChange"].Value != null ? TimelineFromObject(cimInstance.CimInstanceProperties["LastSystemChange"].Value) : (DateTime?)null;
                DateTime? LocalDateTime = cimInstance.CimInstanceProperties["LocalDateTime"].Value != null ? TimelineFromObject(cimInstance.CimInstanceProperties["LocalDateTime"].Value) : (DateTime?)null;
                DateTime? LastBootUpTime = cimInstance.CimInstanceProperties["LastBootUpTime"].Value != null ? TimelineFromObject(cimInstance.CimInstanceProperties["LastBootUpTime"].Value) : (DateTime?)null;

                // A missing or zero process id becomes null; a value above int.MaxValue makes
                // Convert.ToInt32 throw OverflowException, which leaves the method.
                int? process_id = cimInstance.CimInstanceProperties["ProcessID"].Value == null || Convert.ToUInt64(cimInstance.CimInstanceProperties["ProcessID"].Value.ToString()) == 0
                    ? (int?)null
                    : Convert.ToInt32(cimInstance.CimInstanceProperties["ProcessID"].Value.ToString());

                // Each entry copies the values computed above one to one; OperationalStatus
                // receives the feature text.
                HyperVInstanceEntry entry = new HyperVInstanceEntry();
                entry.Caption = Caption;
                entry.EnabledState = enabled_state_text;
                entry.EnabledStateValue = enabled_state;
                entry.HealthState = health_state;
                entry.OperationalStatus = serverfeatures;
                entry.UpTime = up_time;
                entry.LastSystemChange = LastSystemChange;
                entry.LocalDateTime = LocalDateTime;
                entry.LastBootUpTime = LastBootUpTime;
                entry.ProcessId = process_id;
                entry.Name = server;
                // Entries are appended to the caller's shared hyperVData.Instances, so calling the
                // method twice adds the same hosts twice.
                hyperVData.Instances.Add(entry);
                we_sendet++;
                zaehler++;
            }

            // The return counts skipped instances as well as added ones. Example: Limit 2 with
            // five matching instances returns 2 + 3 = 5.
            return zaehler;
        }

        /// <summary>
        /// Lists the Hyper-V instances via WMI and stores them in the HyperV data
        /// </summary>
        /// <param name="hyperVData">A Object</param>
        /// <param name="request">A Client object</param>
        /// <param name="instance_name">Name of the server</param>
        /// <param name="max_count">Maximum number of servers to add; this variant does not apply it</param>
        /// <returns></returns>
        static public int ListHyperVInstancesWMI(HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, string instance_name, int max_count)
        {
            // System.Management only works on Windows, so the WMI path fails fast elsewhere
            // instead of failing inside the library.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }
            int ret_val = 0;
            // Unlike the CIM variant, no computer name is appended here; the remote machine comes
            // in through GetManagementScope and GetSearcher, which receive the request.
            string wmiNamespace = hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? WmiNamespaceV2 : WmiNamespaceV1;
            ManagementScope wmiScope = WmiConnectionHelper.GetManagementScope(request, wmiNamespace);
            ObjectQuery query = new ObjectQuery(showHyperVServers);
            // The searcher and the result collection are both in using blocks, so they are
            // released even if a property read throws inside the loop.
            using (ManagementObjectSearcher searcher = WmiConnectionHelper.GetSearcher(request, wmiNamespace, wmiScope, query))
            {
                using (ManagementObjectCollection results = searcher.Get())
                {
                    string server = String.Empty;
                    foreach (ManagementObject obj in results)
                    {
                        // A null Name becomes an empty string, otherwise it is upper-cased,
                        // matching the CIM variant.
                        server = obj["Name"] == null ? String.Empty : obj["Name"].ToString().ToUpper();
                        // Same exclusion as in CIM: the instance whose upper-cased Name equals its
                        // Caption is not listed; the comparison is case-sensitive.
                        if (server == obj["Caption"].ToString())
                        {
                            // The host itself is not listed
                            continue;
                        }
                        // Unlike the CIM variant, there is no offset or limit handling, and the
                        // match upper-cases and trims instance_name and trims server before an
                        // ordinal comparison. Example: instance_name " host1 " matches server
                        // "HOST1".
                        if (String.IsNullOrEmpty(instance_name) || instance_name.ToUpper().Trim() == server.Trim())
                        {
                            // Hyper-V
                            string Caption = obj["Caption"].ToString();
                            // As in the CIM variant, Architecture feeds both the text and the
                            // numeric EnabledStateValue, and CurrentTimeZone feeds the health
                            // text.
                            string enabled_state_text = GetEnabledState(Convert.ToUInt16(obj["Architecture"].ToString()));
                            ushort enabled_state = Convert.ToUInt16(obj["Architecture"].ToString());
                            string health_state = GetHealthState(Convert.ToUInt16(obj["CurrentTimeZone"].ToString()));
                            string serverfeatures = GetServerFeatures((ushort[])obj["EnabledDefault"]);

                            // Same uptime rule as CIM: missing or zero gives an empty string,
                            // other values are formatted as d.hh:mm:ss.
                            string up_time = obj["OnTimeInMilliseconds"] != null && Convert.ToUInt64(obj["OnTimeInMilliseconds"].ToString()) != 0
                                ? TimeSpan.FromMilliseconds(Convert.ToUInt64(obj["OnTimeInMilliseconds"].ToString())).ToString(@"d\.hh\:mm\:ss")
                                : String.Empty;

                            // WMI returns these times as DMTF strings, so TimelineFromWmiString
                            // parses them; a string that is not 25 characters long gives
                            // DateTime.MinValue.
                            DateTime? LastSystemChange = obj["LastSystemChange"] != null ? TimelineFromWmiString(obj["LastSystemChange"]) : (DateTime?)null;
                            DateTime? LocalDateTime = obj["LocalDateTime"] != null ? TimelineFromWmiString(obj["LocalDateTime"]) : (DateTime?)null;
                            DateTime? LastBootUpTime = obj["LastBootUpTime"] != null ? TimelineFromWmiString(obj["LastBootUpTime"]) : (DateTime?)null;

                            // Same rule as CIM: a missing or zero process id becomes null, other
                            // values are converted to int.
                            int? process_id = obj["ProcessID"] != null && Convert.ToUInt64(obj["ProcessID"].ToString()) != 0
                                ? Convert.ToInt32(obj["ProcessID"].ToString())
                                : (int?)null;

                            HyperVInstanceEntry entry = new HyperVInstanceEntry();
                            entry.Caption = Caption;
                            entry.EnabledState = enabled_state_text;
                            entry.EnabledStateValue = enabled_state;
                            entry.HealthState = health_state;
                            entry.OperationalStatus = serverfeatures;
                            entry.UpTime = up_time;
                            entry.LastSystemChange = LastSystemChange;
                            entry.LocalDateTime = LocalDateTime;
                            entry.LastBootUpTime = LastBootUpTime;
                            entry.ProcessId = process_id;
                            entry.Name = server;
                            // Appended to the shared hyperVData.Instances; ret_val counts only
                            // added entries, so the return is the number of matches.
                            hyperVData.Instances.Add(entry);
                            ret_val++;
                        }
                    }
                    // Explicit dispose whose exceptions are ignored; the using block disposes the
                    // collection again when it ends.
                    try
                    {
                        results.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
                try
                {
                    searcher.Dispose();
                }
                catch (Exception)
                {
                }
            }

            // Returns 0 when nothing matched; exceptions from the query or from property reads are
            // not caught and reach the caller.
            return ret_val;
        }

        /// <summary>
        /// Returns one VM_SummaryInformation per virtual machine, optionally restricted to the VM
        /// whose ElementName equals vm_name; failures inside the variants come back through error
        /// rather than as exceptions, except the platform check of the WMI variant.
        /// </summary>
        static public List<VM_SummaryInformation> ListAllVirtualMachines(string mode, HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, string vm_name, out string error)
        {
            // The literal ".cimmode" or a Linux environment selects CIM, and any other value
            // selects WMI.
            if (mode == ".cimmode" || ServerEnviormentHelper.IsLinuxEnviorment())
            {
                // In case when we working on Linux or CIM mode is enabled
                return ListAllVirtualMachinesCIM(hyperVData, request, vm_name, out error);
            }

            return ListAllVirtualMachinesWMI(hyperVData, request, vm_name, out error);
        }

        static public List<VM_SummaryInformation> ListAllVirtualMachinesCIM(HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, string vm_name, out string error)
        {
            // error is cleared first, so an empty string signals success even when the returned
            // list is empty.
            error = "";

            string query = showAllVMs;
            List<VM_SummaryInformation> ret_val = new List<VM_SummaryInformation>();
            try
            {
                // The name is escaped by wqlEscape before it is placed inside double quotes.
                // Example: vm"1 becomes ElementName = "vm\"1".
                if (!vm_name.IsEmpty())
                {
                    // Restrict the query to the requested virtual machine
                    query = query + " and ElementName = \"" + wqlEscape(vm_name) + "\"";
                }
                // The namespace is built as in the other CIM methods: the chosen namespace with
                // request.ComputerName appended.
                string cimNamespace = (hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? WmiNamespaceV2 : WmiNamespaceV1) + request.ComputerName;
                CimSession cimSession = WmiConnectionHelper.GetCimSession(request);
                IEnumerable<CimInstance> enumInstances = WmiConnectionHelper.QueryInstances(cimSession, cimNamespace, query);

                // Each property below is read in its own try block, so a missing or malformed
                // value leaves only that field at its default instead of dropping the whole VM.
                foreach (CimInstance cimInstance in enumInstances)
                {
                    string server_name = "";
                    try
                    {
                        // Name is upper-cased before the "MICROSOFT:" prefix is removed, so the
                        // removal matches whatever case the source used. Example:
                        // "Microsoft:abc\def" becomes "MICROSOFT:ABC\DEF", then "ABC\DEF", then
                        // "ABC".
                        server_name = cimInstance.CimInstanceProperties["Name"].Value == null ? String.Empty : cimInstance.CimInstanceProperties["Name"].Value.ToString().ToUpper();
                        server_name = server_name.Replace("MICROSOFT:", "");
                        // Only the text before the first backslash is kept; a name without a
                        // backslash is kept whole.
                        server_name = server_name.Split('\\')[0];
                    }
                    catch (Exception)
                    {

                    }

                    DateTime? server_install_date = null;
                    try
                    {

                        // The CIM session returns a DateTime object, so the object converter is
                        // used; absence gives null.
                        server_install_date = (cimInstance.CimInstanceProperties["installdate"].Value != null ? TimelineFromObject(cimInstance.CimInstanceProperties["installdate"].Value) : (DateTime?)null);
                    }
                    catch (Exception)
                    {
                    }

                    string guest_os = "";
                    try
                    {
                        // The guest OS text is upper-cased and stored in Server_OperatingStatus.
                        guest_os = cimInstance.CimInstanceProperties["OSName"].Value == null ? String.Empty : cimInstance.CimInstanceProperties["OSName"].Value.ToString().ToUpper();
                    }
                    catch (Exception)
                    {
                    }

                    string caption = "";
                    try
                    {
                        caption = cimInstance.CimInstanceProperties["Caption"].Value == null ? String.Empty : cimInstance.CimInstanceProperties["Caption"].Value.ToString().ToUpper();
                    }
                    catch (Exception)
                    {

                    }

                    string description = "";

                    try
                    {
                        // Keeps the fourth colon-separated part. Example: "a:b:c:d:e" gives "d";
                        // with fewer than four parts the index throws and description stays empty.
                        description = cimInstance.CimInstanceProperties["Description"].Value == null ? String.Empty : cimInstance.CimInstanceProperties["Description"].Value.ToString().Split(':')[3];
                    }
                    catch (Exception)
                    {

                    }
                    string element_name = "";

                    try
                    {
                        // Newlines in the name are replaced by two spaces so the value stays on
                        // one line; the WMI variant does not do this replacement.
                        element_name = (cimInstance.CimInstanceProperties["ElementName"].Value?.ToString() ?? "").Replace("\n", "  ");
                    }
                    catch (Exception)
                    {

                    }
                    ushort enabled_state = 0;
                    try
                    {
                        // A null value throws on ToString and leaves enabled_state at 0.
                        enabled_state = Convert.ToUInt16(cimInstance.CimInstanceProperties["EnabledState"].Value.ToString());
                    }
                    catch (Exception)
                    {

                    }
                    ushort[] enabled_default = null;
                    try
                    {
                        // The cast succeeds only when the property holds a ushort array; any other
                        // type leaves enabled_default null.
                        enabled_default = (ushort[])cimInstance.CimInstanceProperties["EnabledDefault"].Value;
                    }
                    catch (Exception)
                    {

                    }
                    string heartbeat = "";
                    try
                    {
                        // A numeric id is turned into a label through GetClientState. A null id
                        // becomes "", which Convert.ToInt32 rejects with FormatException.
                        heartbeat = GetClientState(Convert.ToInt32(cimInstance.CimInstanceProperties["id"].Value?.ToString() ?? ""));
                    }
                    catch (Exception)
                    {
                        // On a non-numeric id the raw text is stored as the heartbeat, so the
                        // field holds either a label or the source text.
                        heartbeat = cimInstance.CimInstanceProperties["id"].Value?.ToString() ?? "";
                    }

                    int number_of_processes = 0;
                    try
                    {
                        // A missing value becomes "", which throws FormatException and keeps the
                        // default 0; the same pattern applies to the boolean and long reads below.
                        number_of_processes = Convert.ToInt32(cimInstance.CimInstanceProperties["NumberOfProcesses"].Value?.ToString() ?? "");
                    }
                    catch (Exception)
                    {

                    }
                    bool primary_status = false;
                    try
                    {
                        // Convert.ToBoolean accepts only "True" or "False" in any case; anything
                        // else, including the empty fallback, keeps false.
                        primary_status = Convert.ToBoolean(cimInstance.CimInstanceProperties["PrimaryStatus"].Value?.ToString() ?? "");
                    }
                    catch (Exception)
                    {
                    }
                    long total_memory = 0;
                    try
                    {
                        // total_memory has to be read before the available memory step, which
                        // multiplies by it.
                        total_memory = Convert.ToInt64(cimInstance.CimInstanceProperties["TotalPhysicalMemory"].Value?.ToString() ?? "");
                    }
                    catch (Exception)
                    {
                    }

                    long available_memory = 0;
                    try
                    {
                        // The percentage is parsed as an int; a value outside the int range throws
                        // and available_memory stays 0.
                        long available_percent = Convert.ToInt32(cimInstance.CimInstanceProperties["AvailableMemory"].Value?.ToString() ?? "");
                        // int.MaxValue is treated as a sentinel and skips the calculation, leaving
                        // 0.
                        if (available_percent != int.MaxValue)
                        {
                            // Integer arithmetic on total memory and the complement of the
                            // percentage. Example: total 8192 and AvailableMemory 25 give 8192 *
                            // 75 / 100 = 6144; multiplying before dividing keeps the precision
                            // that dividing first would lose.
                            available_memory = total_memory * (100 - available_percent) / 100;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    VM_SummaryInformation summaryInformation = new VM_SummaryInformation();
                    summaryInformation.Server = server_name;
                    summaryInformation.Server_InstallDate = server_install_date;
                    summaryInformation.Server_OperatingStatus = guest_os;
                    summaryInformation.Caption = caption;
                    summaryInformation.Description = description;
                    summaryInformation.ElementName = element_name;
                    summaryInformation.EnabledState = enabled_state;
                    summaryInformation.EnabledDefault = enabled_default;
                    summaryInformation.Heartbeat = heartbeat;
                    summaryInformation.AvailableMemory = available_memory;
                    summaryInformation.NumberOfProcesses = number_of_processes;
                    summaryInformation.TotalMemory = total_memory;
                    summaryInformation.PrimaryStatus = primary_status;
                    ret_val.Add(summaryInformation);
                }


            }
            catch (Exception e)
            {
                // Any failure outside the per-field try blocks, such as the session or the query,
                // is reported as text; VMs already added stay in the returned list.
                error = $"An error occurred while listing the virtual machines. Error: {e}";
            }



            // The list may be partial when error is set, and empty when nothing matched.
            return ret_val;
        }

        /// <summary>
        /// Reads summary data for one virtual machine named by server through the
        /// GetSummaryInformation method of the management service, and returns a list with at most
        /// one entry.
        /// </summary>
        static public List<VM_SummaryInformation> GetVMDataWMI(HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, string server, out string error)
        {
            // GetVirtualMachineSettings and the management classes rely on System.Management, so
            // the check comes before any WMI call.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }
            // error starts empty; only the catch below sets it.
            error = "";
            List<VM_SummaryInformation> ret_val = new List<VM_SummaryInformation>();
            try
            {
                // The scope uses the namespace chosen by NamespaceVersion; the service object is
                // looked up in that same scope.
                ManagementScope wmiScope = WmiConnectionHelper.GetManagementScope(request, hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? WmiNamespaceV2 : WmiNamespaceV1);
                ManagementObject managementService = WmiConnectionHelper.GetServiceObject(wmiScope, "Msvm_VirtualSystemManagementService");
                // Returns null when the VM has no related settings; the Path access below then
                // throws and the failure ends up in error.
                ManagementObject virtualMachineSettings = GetVirtualMachineSettings(server, wmiScope);
                ManagementObject[] settings = new ManagementObject[1];
                settings[0] = virtualMachineSettings;
                // The parameter object is disposed after the call together with the output.
                ManagementBaseObject inParams = managementService.GetMethodParameters("GetSummaryInformation");

                // The method takes the settings as WMI object path strings, not as objects, so
                // each setting is turned into its Path.Path text.
                string[] settingPaths = new string[settings.Length];
                for (int i = 0; i < settingPaths.Length; i++)
                {
                    settingPaths[i] = settings[i].Path.Path;
                }

                // Request every summary value except 5, 6 and 7
                uint[] requestedInformation = new uint[200];
                // Fills 200 entries with their own index except 5, 6 and 7, which keep the array
                // default 0. Example: the array starts 0, 1, 2, 3, 4, 0, 0, 0, 8, 9.
                for (int i = 0; i < 200; i++)
                {
                    if (i != 5 && i != 6 && i != 7)
                    {
                        requestedInformation[i] = (ushort)i;
                    }
                }
                // Both arrays are set on inParams before InvokeMethod; the names must match the
                // method's parameter names exactly.
                inParams["SettingData"] = settingPaths;
                inParams["RequestedInformation"] = requestedInformation;

                // The options argument is null, so default invoke options apply.
                ManagementBaseObject outParams = managementService.InvokeMethod("GetSummaryInformation", inParams, null);

                VM_SummaryInformation summaryInformation = new VM_SummaryInformation();
                summaryInformation.Server = server;
                // Only a ReturnValue of 0 is read as success; any other value leaves the entry
                // with just Server set.
                if ((uint)outParams["ReturnValue"] == 0)
                {
                    // Each returned object is walked property by property, and the switch copies
                    // known property names into fields of the single summaryInformation.
                    foreach (ManagementBaseObject information in (ManagementBaseObject[])outParams["SummaryInformation"])
                    {
                        foreach (PropertyData property in information.Properties)
                        {
                            // The targets keep the fields of VM_SummaryInformation, so one field
                            // carries a different meaning here than in the list methods. Example:
                            // AvailableMemoryBuffer goes into NumberOfProcesses and ProcessorLoad
                            // into EnabledState.
                            switch (property.Name)
                            {
                                case "AvailableMemoryBuffer":
                                    // A missing value becomes "", which makes Convert throw; that
                                    // exception is not caught inside the loop and moves to the
                                    // outer catch, so no entry is returned.
                                    summaryInformation.NumberOfProcesses = Convert.ToInt64(information["AvailableMemoryBuffer"]?.ToString() ?? "");
                                    break;
                                case "CreationTime":
                                    // CreationTime is a DMTF string and goes through the WMI date
                                    // parser; a wrong length gives DateTime.MinValue.
                                    summaryInformation.Server_InstallDate = TimelineFromWmiString(information["CreationTime"]);
                                    break;
                                case "GuestOperatingSystem":
                                    summaryInformation.Caption = information["GuestOperatingSystem"]?.ToString() ?? "";
                                    break;
                                case "Heartbeat":
                                    summaryInformation.Heartbeat = GetClientState(Convert.ToInt32(information["Heartbeat"]?.ToString() ?? ""));
                                    break;
                                case "MemoryAvailable":
                                    // MemoryUsage is read again here because the switch does not
                                    // follow a set order and TotalMemory may not be set yet when
                                    // this case runs.
                                    long available_memory = 0;
                                    try
                                    {
                                        long memory_usage = Convert.ToInt64(information["MemoryUsage"]?.ToString() ?? "");
                                        long available_percent = Convert.ToInt64(information["MemoryAvailable"]?.ToString() ?? "");
                                        if (available_percent != int.MaxValue)
                                        {
                                            // Same percentage rule as in the list methods, based
                                            // on MemoryUsage. Example: MemoryUsage 4096 and
                                            // MemoryAvailable 30 give 4096 * 70 / 100 = 2867 after
                                            // integer division.
                                            available_memory = memory_usage * (100 - available_percent) / 100;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    summaryInformation.AvailableMemory = available_memory;
                                    break;
                                case "MemorySpansPhysicalNumaNodes":
                                    // Convert.ToBoolean on the string form accepts only "True" or
                                    // "False"; anything else throws to the outer catch.
                                    summaryInformation.PrimaryStatus = Convert.ToBoolean(information["MemorySpansPhysicalNumaNodes"]?.ToString() ?? "");
                                    break;
                                case "MemoryUsage":
                                    summaryInformation.TotalMemory = Convert.ToInt64(information["MemoryUsage"]?.ToString() ?? "");
                                    break;
                                case "Notes":
                                    // Newlines in the notes are replaced by two spaces, as in the
                                    // CIM VM listing.
                                    summaryInformation.ElementName = (information["Notes"]?.ToString() ?? "").Replace("\n", "  ");
                                    break;
                                case "ProcessorLoad":
                                    summaryInformation.EnabledState = Convert.ToUInt16(information["ProcessorLoad"]?.ToString() ?? "");
                                    break;
                                case "ProcessorLoadHistory":
                                    // The cast needs a ushort array; any other type throws to the
                                    // outer catch.
                                    summaryInformation.EnabledDefault = (ushort[])information["ProcessorLoadHistory"];
                                    break;
                                case "Version":
                                    summaryInformation.Server_OperatingStatus = information["Version"]?.ToString() ?? "";
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // The failure goes only to the console; error stays empty and the entry is
                    // still added with only Server set.
                    Console.WriteLine("Failed to retrieve the summary information of the virtual machine.");
                }
                // These calls are skipped when an exception occurs earlier in the try block.
                inParams.Dispose();
                outParams.Dispose();
                // Added on the success path and after a nonzero ReturnValue, so the caller gets
                // one entry unless an exception occurred.
                ret_val.Add(summaryInformation);
            }
            catch (Exception e)
            {
                // The exception text is placed into error and the returned list stays empty.
                error = $"An error occurred while reading the virtual machine summary. Error: {e}";
            }

            return ret_val;
        }

        /// <summary>
        /// WMI counterpart of ListAllVirtualMachinesCIM, with the same field mapping and per-field
        /// try blocks.
        /// </summary>
        static public List<VM_SummaryInformation> ListAllVirtualMachinesWMI(HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, string vm_name, out string error)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }
            error = "";

            string query_src = showAllVMs;
            List<VM_SummaryInformation> ret_val = new List<VM_SummaryInformation>();
            try
            {
                // Same filter as the CIM variant: a non-empty vm_name adds an escaped ElementName
                // clause to the query.
                if (!vm_name.IsEmpty())
                {
                    // Restrict the query to the requested virtual machine
                    query_src = query_src + " and ElementName = \"" + wqlEscape(vm_name) + "\"";
                }
                string wmiNamespace = hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? WmiNamespaceV2 : WmiNamespaceV1;
                ManagementScope wmiScope = WmiConnectionHelper.GetManagementScope(request, wmiNamespace);
                ObjectQuery query = new ObjectQuery(query_src);
                using (ManagementObjectSearcher searcher = WmiConnectionHelper.GetSearcher(request, wmiNamespace, wmiScope, query))
                {
                    using (ManagementObjectCollection results = searcher.Get())
                    {
                        foreach (ManagementObject obj in results)
                        {
                            string server_name = "";
                            try
                            {
                                // Same name handling as in CIM: upper-case, remove "MICROSOFT:",
                                // keep the text before the first backslash.
                                server_name = obj["Name"] == null ? String.Empty : obj["Name"].ToString().ToUpper();
                                server_name = server_name.Replace("MICROSOFT:", "");
                                server_name = server_name.Split('\\')[0];
                            }
                            catch (Exception)
                            {

                            }

                            DateTime? server_install_date = null;
                            try
                            {

                                // WMI returns the install date as a DMTF string, so the string
                                // parser is used here instead of the object converter.
                                server_install_date = obj["installdate"] != null ? TimelineFromWmiString(obj["installdate"]) : (DateTime?)null;
                            }
                            catch (Exception)
                            {
                            }

                            string guest_os = "";
                            try
                            {
                                guest_os = obj["OSName"] == null ? String.Empty : obj["OSName"].ToString().ToUpper();
                            }
                            catch (Exception)
                            {
                            }

                            string caption = "";
                            try
                            {
                                caption = obj["Caption"] == null ? String.Empty : obj["Caption"].ToString().ToUpper();
                            }
                            catch (Exception)
                            {

                            }

                            string description = "";
                            try
                            {
                                // Keeps the fourth colon-separated part, and stays empty when
                                // there are fewer than four parts.
                                description = obj["Description"] == null ? String.Empty : obj["Description"].ToString().Split(':')[3];
                            }
                            catch (Exception)
                            {

                            }
                            string element_name = "";
                            try
                            {
                                // Unlike the CIM variant, newlines in the name are kept.
                                element_name = obj["ElementName"]?.ToString() ?? "";
                            }
                            catch (Exception)
                            {

                            }
                            ushort enabled_state = 0;
                            try
                            {
                                // A null EnabledState throws on ToString and leaves 0.
                                enabled_state = Convert.ToUInt16(obj["EnabledState"].ToString());
                            }
                            catch (Exception)
                            {

                            }
                            ushort[] enabled_default = null;
                            try
                            {
                                enabled_default = (ushort[])obj["EnabledDefault"];
                            }
                            catch (Exception)
                            {

                            }
                            string heartbeat = "";
                            try
                            {
                                // Same heartbeat rule as CIM: a numeric id gives a label from
                                // GetClientState, other text is stored raw, and null ends as "".
                                heartbeat = GetClientState(Convert.ToInt32(obj["id"]?.ToString() ?? ""));
                            }
                            catch (Exception)
                            {
                                heartbeat = obj["id"]?.ToString() ?? "";
                            }

                            int number_of_processes = 0;
                            try
                            {
                                number_of_processes = Convert.ToInt32(obj["NumberOfProcesses"]?.ToString() ?? "");
                            }
                            catch (Exception)
                            {

                            }
                            bool primary_status = false;
                            try
                            {
                                primary_status = Convert.ToBoolean(obj["PrimaryStatus"]?.ToString() ?? "");
                            }
                            catch (Exception)
                            {
                            }
                            long total_memory = 0;
                            try
                            {
                                total_memory = Convert.ToInt64(obj["TotalPhysicalMemory"]?.ToString() ?? "");
                            }
                            catch (Exception)
                            {
                            }

                            long available_memory = 0;
                            try
                            {
                                // Same calculation as the CIM variant, based on the total_memory
                                // read just above. Example: total 4000 and 40 available give 4000
                                // * 60 / 100 = 2400.
                                long available_percent = Convert.ToInt32(obj["AvailableMemory"]?.ToString() ?? "");
                                if (available_percent != int.MaxValue)
                                {
                                    available_memory = total_memory * (100 - available_percent) / 100;
                                }
                            }
                            catch (Exception)
                            {
                            }

                            VM_SummaryInformation summaryInformation = new VM_SummaryInformation();
                            summaryInformation.Server = server_name;
                            summaryInformation.Server_InstallDate = server_install_date;
                            summaryInformation.Server_OperatingStatus = guest_os;
                            summaryInformation.Caption = caption;
                            summaryInformation.Description = description;
                            summaryInformation.ElementName = element_name;
                            summaryInformation.EnabledState = enabled_state;
                            summaryInformation.EnabledDefault = enabled_default;
                            summaryInformation.Heartbeat = heartbeat;
                            summaryInformation.AvailableMemory = available_memory;
                            summaryInformation.NumberOfProcesses = number_of_processes;
                            summaryInformation.TotalMemory = total_memory;
                            summaryInformation.PrimaryStatus = primary_status;
                            ret_val.Add(summaryInformation);


                        }
                        // Explicit dispose with exceptions ignored; the surrounding using blocks
                        // dispose again on exit.
                        try
                        {
                            results.Dispose();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    try
                    {
                        searcher.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from the scope, the searcher or the enumeration are reported as text; VMs
                // already read stay in the list.
                error = $"An error occurred while listing the virtual machines. Error: {e}";
            }



            return ret_val;
        }

        /// <summary>
        /// Maps the numeric state to a fixed display label for the cases 2, 6, 12 and 13; every
        /// other value, including negatives, gets the default label.
        /// </summary>
        static private string GetClientState(int state)
        {
            switch (state)
            {
                case 2:
                    return " 正在运行";
                case 6:
                    return "已停止";
                case 12:
                    return "回收";
                case 13:
                    return "虚拟系统保存状态";
                default:
                    return "未知";
            }
        }

        /// <summary>
        /// Returns one VM_NetworkInformation per guest adapter configuration, optionally filtered
        /// to the VM named by server.
        /// </summary>
        static public List<VM_NetworkInformation> BuildAdditionalVMNetworkDetails(HyperVData hypervData, CytaTro.Server.DraroTec.DraroTecRequest request, string server, string mode)
        {
            // ".cimmode" or a Linux environment selects the CIM variant.
            if (mode == ".cimmode" || ServerEnviormentHelper.IsLinuxEnviorment())
            {
                // In case when we working on Linux or CIM mode is enabled
                return BuildAdditionalVMNetworkDetailsCIM(hypervData, request, server);
            }

            return BuildAdditionalVMNetworkDetailsWMI(hypervData, request, server);
        }

        /// <summary>
        /// Reads guest network adapter configurations over WMI and builds one entry per adapter
        /// whose VM name passes the filter.
        /// </summary>
        static public List<VM_NetworkInformation> BuildAdditionalVMNetworkDetailsWMI(HyperVData hypervData, CytaTro.Server.DraroTec.DraroTecRequest request, string server)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }
            List<VM_NetworkInformation> ret_val = new List<VM_NetworkInformation>();
            // Declared outside the loop, so each row overwrites it before use.
            string server_name = "";

            // The namespace is chosen as in the other methods; the remote machine is reached
            // through the request passed to the helper.
            string wmiNamespace = hypervData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? WmiNamespaceV2 : WmiNamespaceV1;
            ManagementScope wmiScope = WmiConnectionHelper.GetManagementScope(request, wmiNamespace);
            ObjectQuery query = new ObjectQuery(showNetworkAdapters);
            using (ManagementObjectSearcher searcher = WmiConnectionHelper.GetSearcher(request, wmiNamespace, wmiScope, query))
            {
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (ManagementObject obj in results)
                    {

                        try
                        {
                            // The "Microsoft:" prefix is removed case-sensitively and the name is
                            // not upper-cased, unlike the VM listing. Example:
                            // "Microsoft:GUEST\abc" gives "GUEST".
                            server_name = (obj["Name"]?.ToString() ?? "").Replace("Microsoft:", "");
                            server_name = server_name.Split('\\')[0];
                            // A non-empty server keeps only rows whose name equals it exactly,
                            // case included; an empty server keeps every row.
                            if (!server.IsEmpty() && !server_name.Equals(server))
                            {
                                continue;
                            }

                        }
                        catch (Exception)
                        {
                            // A row whose name cannot be read is skipped rather than added with an
                            // empty name.
                            continue;

                        }
                        // All array properties below are joined with this separator. Example: two
                        // addresses give "a,b".
                        string separator = ",";
                        // IP4
                        string ip_lst = "";
                        try
                        {
                            // The cast needs a string array; another type throws and the field
                            // stays empty, and a null value also leaves it empty.
                            string[] ip = (string[])obj["ComputerNameRealm"];
                            if (ip != null)
                                ip_lst = String.Join(separator, ip);
                        }
                        catch (Exception) { }
                        string ip_addr_enabled = "";
                        try
                        {
                            // Same rule: a joined string array when present, otherwise an empty
                            // string.
                            string[] ip = (string[])obj["FQDN"];
                            if (ip != null)
                                ip_addr_enabled = String.Join(separator, ip);
                        }
                        catch (Exception) { }

                        // IPv6
                        string ip6_lst = "";
                        try
                        {
                            // The IPv6 fields follow the same rule as the IPv4 ones.
                            string[] ip6 = (string[])obj["DefaultExtensionCheckForAvailableUpdateUsers"];
                            if (ip6 != null)
                                ip6_lst = String.Join(separator, ip6);
                        }
                        catch (Exception) { }

                        string ipv6_addr_enabled = "";
                        try
                        {
                            string[] ip6 = (string[])obj["DryRunsCompleted"];
                            if (ip6 != null)
                                ipv6_addr_enabled = String.Join(separator, ip6);
                        }
                        catch (Exception) { }

                        bool ipv4_last_operation_succeeded = false;
                        try
                        {
                            // Only "True" or "False" parse; anything else, including a missing
                            // value, keeps false.
                            ipv4_last_operation_succeeded = Convert.ToBoolean(obj["LastOperationSucceeded"]?.ToString() ?? "");
                        }
                        catch (Exception) { }

                        // Each field below takes the value computed above; HloIpAddressesV4_active
                        // is the only non-string field.
                        VM_NetworkInformation info = new VM_NetworkInformation();

                        info.HloIpAddressesV4 = ip_lst;
                        info.HloIpAddressesV4_active = ipv4_last_operation_succeeded;
                        info.HloIpAddressesV4_enabled = ip_addr_enabled;
                        info.Server = server_name;
                        info.HloIpAddressesV6 = ip6_lst;
                        info.HloIpAddressesV6_enabled = ipv6_addr_enabled;
                        ret_val.Add(info);
                    }
                    try
                    {
                        results.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
                try
                {
                    searcher.Dispose();
                }
                catch (Exception)
                {
                }
                // Returns inside the using block, so the searcher is disposed after the list is
                // handed back; an empty list means no row matched.
                return ret_val;
            }
        }

        /// <summary>
        /// CIM counterpart of the WMI network builder, with the same property names, filtering and
        /// joining rules.
        /// </summary>
        static public List<VM_NetworkInformation> BuildAdditionalVMNetworkDetailsCIM(HyperVData hypervData, CytaTro.Server.DraroTec.DraroTecRequest request, string server)
        {
            List<VM_NetworkInformation> ret_val = new List<VM_NetworkInformation>();
            string server_name = "";

            // The namespace is built as in the other CIM methods, with request.ComputerName
            // appended.
            string cimNamespace = (hypervData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? WmiNamespaceV2 : WmiNamespaceV1) + request.ComputerName;
            CimSession cimSession = WmiConnectionHelper.GetCimSession(request);
            IEnumerable<CimInstance> enumInstances = WmiConnectionHelper.QueryInstances(cimSession, cimNamespace, showNetworkAdapters);

            // Each instance goes through the same name filter and per-field try blocks as the WMI
            // loop.
            foreach (CimInstance cimInstance in enumInstances)
            {


                try
                {

                    // Removes the case-sensitive "Microsoft:" prefix and keeps the text before the
                    // first backslash; the name is not upper-cased.
                    server_name = (cimInstance.CimInstanceProperties["Name"].Value?.ToString() ?? "").Replace("Microsoft:", "");
                    server_name = server_name.Split('\\')[0];
                    // Exact, case-sensitive match when server is not empty.
                    if (!server.IsEmpty() && !server_name.Equals(server))
                    {
                        continue;
                    }

                }
                catch (Exception)
                {
                    continue;

                }
                string separator = ",";
                // IP4
                string ip_lst = "";
                try
                {
                    // The cast needs a string array; another type throws and leaves the field
                    // empty.
                    string[] ip = (string[])cimInstance.CimInstanceProperties["ComputerNameRealm"].Value;
                    if (ip != null)
                        ip_lst = String.Join(separator, ip);
                }
                catch (Exception) { }
                string ip_addr_enabled = "";
                try
                {
                    string[] ip = (string[])cimInstance.CimInstanceProperties["FQDN"].Value;
                    if (ip != null)
                        ip_addr_enabled = String.Join(separator, ip);
                }
                catch (Exception) { }

                // IPv6
                string ip6_lst = "";
                try
                {
                    string[] ip6 = (string[])cimInstance.CimInstanceProperties["DefaultExtensionCheckForAvailableUpdateUsers"].Value;
                    if (ip6 != null)
                        ip6_lst = String.Join(separator, ip6);
                }
                catch (Exception) { }

                string ipv6_addr_enabled = "";
                try
                {
                    string[] ip6 = (string[])cimInstance.CimInstanceProperties["DryRunsCompleted"].Value;
                    if (ip6 != null)
                        ipv6_addr_enabled = String.Join(separator, ip6);
                }
                catch (Exception) { }

                // Defaults to false when the value is missing or cannot be parsed.
                bool ipv4_last_operation_succeeded = false;
                try
                {
                    ipv4_last_operation_succeeded = Convert.ToBoolean(cimInstance.CimInstanceProperties["LastOperationSucceeded"].Value?.ToString() ?? "");
                }
                catch (Exception) { }

                VM_NetworkInformation info = new VM_NetworkInformation();

                info.HloIpAddressesV4 = ip_lst;
                info.HloIpAddressesV4_active = ipv4_last_operation_succeeded;
                info.HloIpAddressesV4_enabled = ip_addr_enabled;
                info.Server = server_name;
                info.HloIpAddressesV6 = ip6_lst;
                info.HloIpAddressesV6_enabled = ipv6_addr_enabled;
                ret_val.Add(info);

            }
            // Returns an empty list when no instance matched; errors from the session or the query
            // are not caught here.
            return ret_val;
        }


        /// <summary>
        /// Linear search that returns the first entry whose Server equals the name exactly, case
        /// included, so with duplicate names only the first entry is enriched.
        /// </summary>
        static private VM_SummaryInformation FindVM(List<VM_SummaryInformation> vmSummaryInformations, string server)
        {
            foreach (var vmSummaryInformation in vmSummaryInformations)
            {
                if (vmSummaryInformation.Server == server)
                {
                    return vmSummaryInformation;
                }
            }
            // null means no VM in the list matched; both callers skip such rows.
            return null;
        }

        /// <summary>
        /// Enriches the given summaries in place with processor time, heartbeat flag, memory
        /// pressure and a pressure level; entries with no matching summary instance are left
        /// unchanged.
        /// </summary>
        static public void BuildAdditionalVMDetails(string mode, HyperVData hypervData, CytaTro.Server.DraroTec.DraroTecRequest request, List<VM_SummaryInformation> vmSummaryInformations)
        {
            // ".cimmode" or a Linux environment selects CIM.
            if (mode == ".cimmode" || ServerEnviormentHelper.IsLinuxEnviorment())
            {
                // In case when we working on Linux or CIM mode is enabled
                BuildAdditionalVMDetailsCIM(hypervData, request, vmSummaryInformations);
                return;
            }
            BuildAdditionalVMDetailsWMI(hypervData, request, vmSummaryInformations);
        }

        /// <summary>
        /// Reads all Msvm_SummaryInformation instances over WMI and copies their values into the
        /// matching entries of vmSummaryInformations.
        /// </summary>
        static public void BuildAdditionalVMDetailsWMI(HyperVData hypervData, CytaTro.Server.DraroTec.DraroTecRequest request, List<VM_SummaryInformation> vmSummaryInformations)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }
            // Declared outside the loop but assigned through FindVM on each row before any use,
            // because unmatched rows continue early.
            VM_SummaryInformation info = null;

            string wmiNamespace = hypervData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? WmiNamespaceV2 : WmiNamespaceV1;
            ManagementScope wmiScope = WmiConnectionHelper.GetManagementScope(request, wmiNamespace);
            // No filter in the query, so every VM on the host is read and matching is done in
            // code.
            ObjectQuery query = new ObjectQuery("SELECT * FROM Msvm_SummaryInformation");
            using (ManagementObjectSearcher searcher = WmiConnectionHelper.GetSearcher(request, wmiNamespace, wmiScope, query))
            {
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (ManagementObject obj in results)
                    {

                        string server_name = "";
                        try
                        {
                            // The object path is read through the __Path system property; a
                            // missing value becomes "".
                            string path = obj["__Path"]?.ToString() ?? "";
                            // Keeps the text before the first backslash and removes the InstanceID
                            // prefix; that remainder is the name looked up in the list.
                            server_name = path.Split('\\')[0].Replace("Msvm_SummaryInformation.InstanceID=Microsoft:", "");
                            if (server_name == "")
                            {
                                continue;
                            }
                            // Matching uses the Server field that the listing methods filled, so
                            // the two name forms must agree for any entry to be enriched.
                            info = FindVM(vmSummaryInformations, server_name);
                            if (info == null)
                            {
                                continue;
                            }


                        }
                        catch (Exception)
                        {

                            continue;
                        }


                        // Each field is set on info only when its parse succeeds, so a failed
                        // parse keeps the value already stored in the entry.
                        long processor_time = 0;

                        try
                        {
                            // A missing value becomes "", which throws FormatException and leaves
                            // ProcessorTime untouched.
                            processor_time = Convert.ToInt64(obj["ProcessorTime"] == null ? String.Empty : obj["ProcessorTime"].ToString().ToUpper());
                            info.ProcessorTime = processor_time;
                        }
                        catch (Exception)
                        {
                        }

                        bool heartbeat_enabled = false;


                        try
                        {
                            // A null HeartbeatEnabled throws on ToString, so heartbeat_enabled
                            // stays false and the level below takes the path for a missing
                            // heartbeat.
                            heartbeat_enabled = Convert.ToBoolean(obj["HeartbeatEnabled"].ToString());
                            info.HeartbeatEnabled = heartbeat_enabled;

                        }
                        catch (Exception)
                        {
                        }

                        long memory_pressure = 0;


                        try
                        {
                            // MemoryPressure is stored on info before the level step below, which
                            // reads it back from info.
                            memory_pressure = Convert.ToInt64(obj["MemoryPressure"] == null ? String.Empty : obj["MemoryPressure"].ToString().ToUpper());
                            info.MemoryPressure = memory_pressure;

                        }
                        catch (Exception)
                        {

                        }

                        long memory_usage = 0;
                        try
                        {
                            // MaxMemory is stored in the MemoryUsage field.
                            memory_usage = Convert.ToInt64(obj["MaxMemory"] == null ? String.Empty : obj["MaxMemory"].ToString().ToUpper());
                            info.MemoryUsage = memory_usage;
                        }
                        catch (Exception)
                        {

                        }

                        // The level is computed in its own try block, so a parse failure here
                        // leaves MemoryPressureLevel at its previous value.
                        try
                        {
                            string memoryPressureLevel = "";
                            // With the heartbeat on, an unknown memory status wins; otherwise the
                            // level comes from the stored pressure. With the heartbeat off, only
                            // the VM_LowMemory check can set a level.
                            if (heartbeat_enabled)
                            {
                                // A missing MemoryStatusUnknown becomes "", which throws and skips
                                // the whole level step.
                                bool memory_status_unknown = Convert.ToBoolean(obj["MemoryStatusUnknown"]?.ToString() ?? "");
                                if (memory_status_unknown)
                                {
                                    memoryPressureLevel = "  Unknown";
                                }
                                else if (info != null)
                                {
                                    long current_pressure = info.MemoryPressure;
                                    // int.MaxValue is a sentinel that leaves the level empty.
                                    if (current_pressure != int.MaxValue)
                                    {
                                        if (current_pressure >= 0)
                                        {
                                            // Pressures above 80 are "  High", 0 to 80 "  Normal",
                                            // negative values "  Low". Example: 85 gives High, 80
                                            // gives Normal, -1 gives Low. The labels carry two
                                            // leading spaces.
                                            memoryPressureLevel = (current_pressure > 80 ? "  High" : "  Normal");
                                        }
                                        else
                                        {
                                            memoryPressureLevel = "  Low";
                                        }
                                    }
                                }
                            }
                            else if (info != null && info.VM_LowMemory())
                            {
                                // Set only when the heartbeat is off and VM_LowMemory returns
                                // true; otherwise the level stays empty.
                                memoryPressureLevel = "  repleteMemory";
                            }
                            // Always written when the try block runs to here, so an empty string
                            // overwrites an earlier level.
                            info.MemoryPressureLevel = memoryPressureLevel;
                        }
                        catch (Exception) { }
                    }
                    // Explicit dispose with exceptions ignored; the using blocks dispose again on
                    // exit.
                    try
                    {
                        results.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
                try
                {
                    searcher.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// CIM counterpart of BuildAdditionalVMDetailsWMI with the same matching and level rules;
        /// the session comes from the request and is not disposed here.
        /// </summary>
        static public void BuildAdditionalVMDetailsCIM(HyperVData hypervData, CytaTro.Server.DraroTec.DraroTecRequest request, List<VM_SummaryInformation> vmSummaryInformations)
        {
            VM_SummaryInformation info = null;

            string cimNamespace = (hypervData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? WmiNamespaceV2 : WmiNamespaceV1) + request.ComputerName;
            CimSession cimSession = WmiConnectionHelper.GetCimSession(request);
            IEnumerable<CimInstance> enumInstances = WmiConnectionHelper.QueryInstances(cimSession, cimNamespace, "SELECT * FROM Msvm_SummaryInformation");
            foreach (CimInstance cimInstance in enumInstances)
            {


                string server_name = "";
                try
                {
                    // Unlike the WMI variant, the path is upper-cased before the prefix removal on
                    // the next line.
                    string path = cimInstance.CimInstanceProperties["__Path"].Value == null ? String.Empty : cimInstance.CimInstanceProperties["__Path"].Value.ToString().ToUpper();
                    // The prefix is removed in upper case to match the upper-cased path, and the
                    // remainder is looked up in the list with FindVM.
                    server_name = path.Split('\\')[0].Replace("MSVM_SUMMARYINFORMATION.INSTANCEID=MICROSOFT:", "");
                    if (server_name == "")
                    {
                        continue;
                    }
                    info = FindVM(vmSummaryInformations, server_name);
                    if (info == null)
                    {
                        continue;
                    }


                }
                catch (Exception)
                {

                    continue;
                }


                long processor_time = 0;

                try
                {
                    processor_time = Convert.ToInt64(cimInstance.CimInstanceProperties["ProcessorTime"].Value == null ? String.Empty : cimInstance.CimInstanceProperties["ProcessorTime"].Value.ToString().ToUpper());
                    info.ProcessorTime = processor_time;
                }
                catch (Exception)
                {
                }

                bool heartbeat_enabled = false;


                try
                {
                    // Missing values become "", which throws and keeps heartbeat_enabled false,
                    // leading to the branch for a missing heartbeat.
                    heartbeat_enabled = Convert.ToBoolean(cimInstance.CimInstanceProperties["HeartbeatEnabled"].Value == null ? String.Empty : cimInstance.CimInstanceProperties["HeartbeatEnabled"].Value.ToString().ToUpper());
                    info.HeartbeatEnabled = heartbeat_enabled;

                }
                catch (Exception)
                {
                }

                long memory_pressure = 0;


                try
                {
                    memory_pressure = Convert.ToInt64(cimInstance.CimInstanceProperties["MemoryPressure"].Value == null ? String.Empty : cimInstance.CimInstanceProperties["MemoryPressure"].Value.ToString().ToUpper());
                    info.MemoryPressure = memory_pressure;

                }
                catch (Exception)
                {

                }

                long memory_usage = 0;
                try
                {
                    memory_usage = Convert.ToInt64(cimInstance.CimInstanceProperties["MaxMemory"].Value == null ? String.Empty : cimInstance.CimInstanceProperties["MaxMemory"].Value.ToString().ToUpper());
                    info.MemoryUsage = memory_usage;
                }
                catch (Exception)
                {

                }

                // Same rules as the WMI variant: an unknown status gives "  Unknown", pressure
                // above 80 "  High", 0 to 80 "  Normal", negative "  Low", int.MaxValue nothing.
                try
                {
                    string memoryPressureLevel = "";
                    if (heartbeat_enabled)
                    {
                        bool memory_status_unknown = Convert.ToBoolean(cimInstance.CimInstanceProperties["MemoryStatusUnknown"].Value == null ? String.Empty : cimInstance.CimInstanceProperties["MemoryStatusUnknown"].Value.ToString().ToUpper());
                        if (memory_status_unknown)
                        {
                            memoryPressureLevel = "  Unknown";
                        }
                        else if (info != null)
                        {
                            long current_pressure = info.MemoryPressure;
                            if (current_pressure != int.MaxValue)
                            {
                                if (current_pressure >= 0)
                                {
                                    memoryPressureLevel = (current_pressure > 80 ? "  High" : "  Normal");
                                }
                                else
                                {
                                    memoryPressureLevel = "  Low";
                                }
                            }
                        }
                    }
                    else if (info != null && info.VM_LowMemory())
                    {
                        // Used only when the heartbeat is off; the result is written to info even
                        // when it is empty.
                        memoryPressureLevel = "  repleteMemory";
                    }
                    info.MemoryPressureLevel = memoryPressureLevel;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Parses CIM-XML INSTANCE strings and appends, per instance, its ElementName to item_l and
        /// its single PropertyValues value to item_xml, so the two lists stay parallel by index.
        /// </summary>
        private static void GetFromXml(string[] xmls, List<string> item_l, List<string> item_xml)
        {
            // A null array adds nothing; the lists are only appended to, never cleared.
            if (xmls != null)
            {
                for (int i = 0; i < xmls.Length - 1; i++)
                {
                    XmlDocument xml_doc = new XmlDocument();
                    xml_doc.LoadXml(xmls[i] == null ? "" : xmls[i]);
                    // Needs an INSTANCE root with a PROPERTY.ARRAY-style node named PropertyValues
                    // holding a VALUE.ARRAY; without it the instance is skipped.
                    XmlNode found_n = xml_doc.SelectSingleNode("/INSTANCE/PROPERTY[@NAME=\"PropertyValues\"]/VALUE.ARRAY");
                    if (found_n != null)
                    {
                        string val = "";
                        // Only an array with exactly one child yields a value; zero or several
                        // children leave val empty and skip the instance.
                        if (found_n.ChildNodes.Count == 1)
                        {
                            val = found_n.ChildNodes[0].InnerText;
                        }
                        if (!val.IsEmpty())
                        {
                            // SelectSingleNode returns null when there is no ElementName VALUE
                            // node, and InnerText on null throws NullReferenceException.
                            string nm = xml_doc.SelectSingleNode("/INSTANCE/PROPERTY[@NAME=\"ElementName\"]/VALUE").InnerText;
                            if (!nm.IsEmpty())
                            {
                                // Both Adds happen together, only when name and value are both
                                // non-empty, which keeps the index pairing intact.
                                item_l.Add(nm);
                                item_xml.Add(val);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Escapes text for use inside a double-quoted WQL string literal.
        /// </summary>
        private static string wqlEscape(String s)
        {
            // Null and empty input are returned as they are, so a null stays null.
            if (s == null || s.Length == 0)
            {
                return s;
            }
            String w = "\\";
            String q = "\"";
            // Backslashes are doubled first so that the backslashes added before quotes are not
            // doubled again. Example: a"b\c becomes a\"b\\c.
            return s.Replace(w, w + w)
                    .Replace(q, w + q);
        }

        /// <summary>
        /// Text of the enabled state of a virtual system
        /// </summary>
        static private string GetEnabledState(ushort state)
        {
            string enabledState = String.Empty;
            // Maps enabled state codes to text; codes 0 to 10 and several from 32768 upward have
            // labels, and any other code comes back as its decimal text. Example: 11 gives "11".
            switch (state)
            {
                case 0:
                    enabledState = "Unknown";
                    break;
                case 1:
                    enabledState = "Other";
                    break;
                case 2:
                    enabledState = "Enabled";
                    break;
                case 3:
                    enabledState = "Disabled";
                    break;
                case 4:
                    enabledState = "Shutting Down";
                    break;
                case 5:
                    enabledState = "Not Applicable";
                    break;
                case 6:
                    enabledState = "Enabled but Offline";
                    break;
                case 7:
                    enabledState = "In Test";
                    break;
                case 8:
                    enabledState = "Deferred";
                    break;
                case 9:
                    enabledState = "Quiesce";
                    break;
                case 10:
                    enabledState = "Starting";
                    break;
                // Some codes from 32768 upward reuse labels of lower codes, so the text alone does
                // not give the code back; the caller keeps the raw value in EnabledStateValue for
                // that reason.
                case 32768:
                    enabledState = "Quiesce";
                    break;
                case 32769:
                    enabledState = "Suspended";
                    break;
                case 32770:
                    enabledState = "Starting";
                    break;
                case 32771:
                    enabledState = "Snapshotting";
                    break;
                case 32773:
                    enabledState = "Saving";
                    break;
                case 32774:
                    enabledState = "Stopping";
                    break;
                case 32776:
                    enabledState = "Pausing";
                    break;
                case 32777:
                    enabledState = "Resuming";
                    break;
                default:
                    enabledState = state.ToString();
                    break;
            }
            return enabledState;
        }

        /// <summary>
        /// Text of the health state of a virtual system
        /// </summary>
        static private string GetHealthState(ushort state)
        {
            // Only 5, 20 and 25 have labels; other codes come back as decimal text. Example: 10
            // gives "10".
            string healthState = "";
            switch (state)
            {
                case 5:
                    healthState = "OK";
                    break;
                case 20:
                    healthState = "Major Failure";
                    break;
                case 25:
                    healthState = "Critical Failure";
                    break;
                default:
                    healthState = state.ToString();
                    break;
            }
            return healthState;
        }

        /// <summary>
        /// Builds comma-terminated text from at most the first two codes. Example: [3, 32769] gives
        /// "Hyper-V Synthetic Keyboard,Hyper-V Dynamic Memory Balancer,". A null array throws on
        /// Length.
        /// </summary>
        static private string GetServerFeatures(ushort[] features)
        {
            string serverfeatures = String.Empty;
            // An empty array gives an empty string.
            if (features.Length == 0)
            {
                return serverfeatures;
            }
            // An unknown first code adds nothing but does not stop the second code from being
            // read.
            switch (features[0])
            {
                case 2:
                    serverfeatures = "Hyper-V Integration Service Heartbeat Feature,";
                    break;
                case 3:
                    serverfeatures = "Hyper-V Synthetic Keyboard,";
                    break;
                case 5:
                    serverfeatures = "Hyper-V Synthetic Mouse,";
                    break;
                case 10:
                    serverfeatures = "Hyper-V Stand By Services,";
                    break;
                case 11:
                    serverfeatures = "Hyper-V Guest Shutdown Service,";
                    break;
                case 15:
                    serverfeatures = "Hyper-V Synthetic SCSI Controller,";
                    break;
                default:
                    break;
            }

            // A single code, or a first code of 2, ends the text after the first part. Example:
            // [2, 32769] gives only the heartbeat feature text.
            if (features.Length == 1 || features[0] == 2)
            {
                return serverfeatures;
            }

            // The second code is matched only against 32768 to 32774; other values add nothing.
            switch (features[1])
            {
                case 32768:
                    serverfeatures += "Hyper-V Integration Services,";
                    break;
                case 32769:
                    serverfeatures += "Hyper-V Dynamic Memory Balancer,";
                    break;
                case 32770:
                    serverfeatures += "Hyper-V Dynamic Memory VSC,";
                    break;
                case 32771:
                    serverfeatures += "Hyper-V Synthetic RDV NIC Configuration,";
                    break;
                case 32772:
                    serverfeatures += "Hyper-V Large Memory Backing,";
                    break;
                case 32773:
                    serverfeatures += "Hyper-V VSC Operations,";
                    break;
                case 32774:
                    serverfeatures += "Hyper-V KDVM Support Int Feature,";
                    break;
                default:
                    break;
            }

            // The result ends in a comma whenever it is not empty.
            return serverfeatures;
        }

        /// <summary>
        /// Converts a CIM property value to local time; null or any object that is not a DateTime
        /// gives DateTime.MinValue.
        /// </summary>
        static private DateTime TimelineFromObject(object value)
        {
            if (value == null)
            {
                return DateTime.MinValue;
            }
            // The as cast yields null for any other type, including strings, so a DMTF string
            // passed here gives MinValue instead of being parsed.
            DateTime? dateTime = value as DateTime?;
            if (!dateTime.HasValue)
            {
                return DateTime.MinValue;
            }
            // ToLocalTime converts only values of kind Utc or Unspecified; a value of kind Local
            // is returned unchanged.
            return dateTime.Value.ToLocalTime();
        }

        /// <summary>
        /// Converts a WMI date string (yyyymmddHHMMSS.mmmmmmsUUU) into a DateTime
        /// </summary>
        static private DateTime TimelineFromWmiString(object value)
        {
            // Defaults used for fields written as asterisks: the current year, month 1, day 1 and
            // zero for the time parts.
            int year = DateTime.Now.Year;
            int month = 1;
            int day = 1;
            int hour = 0;
            int minute = 0;
            int second = 0;
            int millisecond = 0;
            if (value == null)
            {
                return DateTime.MinValue;
            }
            // Non-string values give null through the as cast and return DateTime.MinValue below.
            string dmtf = value as string;
            if (String.Empty == dmtf || dmtf == null)
            {
                return DateTime.MinValue;
            }
            // Only the full 25-character DMTF form is accepted; any other length gives
            // DateTime.MinValue.
            if (dmtf.Length != 25)
            {
                return DateTime.MinValue;
            }
            // Fixed positions: 0 to 3 year, 4 to 5 month, 6 to 7 day, 8 to 9 hour, 10 to 11
            // minute, 12 to 13 second. Each field of all asterisks keeps its default, and
            // non-numeric text throws FormatException.
            string part = dmtf.Substring(0, 4);
            if ("****" != part)
            {
                year = Convert.ToInt32(part);
            }
            part = dmtf.Substring(4, 2);
            if ("**" != part)
            {
                month = Convert.ToInt32(part);
            }
            part = dmtf.Substring(6, 2);
            if ("**" != part)
            {
                day = Convert.ToInt32(part);
            }
            part = dmtf.Substring(8, 2);
            if ("**" != part)
            {
                hour = Convert.ToInt32(part);
            }
            part = dmtf.Substring(10, 2);
            if ("**" != part)
            {
                minute = Convert.ToInt32(part);
            }
            part = dmtf.Substring(12, 2);
            if ("**" != part)
            {
                second = Convert.ToInt32(part);
            }
            // Reads the first three of the fractional digits after the dot at position 14 as
            // milliseconds; the other fractional digits and the offset at positions 18 to 24 are
            // ignored.
            part = dmtf.Substring(15, 3);
            if ("***" != part)
            {
                millisecond = Convert.ToInt32(part);
            }
            // Out-of-range parts such as month 13 make the DateTime constructor throw
            // ArgumentOutOfRangeException.
            DateTime date = new DateTime(year, month, day, hour, minute, second, millisecond);
            // The value has kind Unspecified, which ToLocalTime treats as UTC, so the result is
            // shifted by the local offset whatever offset the string carried.
            return date.ToLocalTime();
        }

        /// <summary>
        /// Returns the first Msvm_VirtualSystemSettingData related to the named VM through
        /// Msvm_SettingsDefineState, or null when there is none.
        /// </summary>
        private static ManagementObject GetVirtualMachineSettings(string name, ManagementScope scope)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }
            // The VM lookup is done by WmiConnectionHelper in the given scope, so name means
            // whatever that helper matches on.
            ManagementObject virtualMachine = WmiConnectionHelper.GetVirtualMachine(name, scope);
            // The association is walked with SettingData as the result role and ManagedElement as
            // this object's role; the final false argument selects the class instances, not the
            // class definitions.
            ManagementObjectCollection settingsCollection = virtualMachine.GetRelated("Msvm_VirtualSystemSettingData", "Msvm_SettingsDefineState", null, null, "SettingData", "ManagedElement", false, null);
            ManagementObject virtualMachineSettings = null;
            // The loop exits after the first item, so with several related settings only the first
            // one returned is used.
            foreach (ManagementObject settings in settingsCollection)
            {
                virtualMachineSettings = settings;
                break;
            }
            // The collection is not disposed here; the returned object stays usable by the caller.
            return virtualMachineSettings;
        }
    }
}
