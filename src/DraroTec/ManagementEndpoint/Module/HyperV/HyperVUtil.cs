/*
 * Gathers Hyper-V host processor details, per-VM summary data, guest network adapter settings and
 * VM heartbeat health by querying WMI classes over one of two transports. The _winrm methods go
 * through a CimSession built from the request. The _wmi methods use System.Management and throw
 * PlatformNotSupportedException when not running on Windows. Each public dispatcher picks the CIM
 * route when its string argument is empty or the connection is SSH to a non-Windows system, and
 * the System.Management route otherwise. The heartbeat methods only update VM_SummaryInformation
 * objects already in the list they are given, matched by name, so that list has to be filled
 * first. Private helpers turn numeric codes into text and CIM or DMTF times into local DateTime
 * values.
 */
using System;
using System.Collections.Generic;
using System.Management;
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Modules;
using SelvaRia;
using Microsoft.Management.Infrastructure;
using System.Xml;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    partial class HyperVUtil
    {
        /// <summary>
        /// Every method uses NamespaceV2 only when NSVersion is V2 and falls back to this
        /// backslash-separated namespace for any other value.
        /// </summary>
        static readonly string NamespaceV1 = @"root\virtualization";
        static readonly string NamespaceV2 = @"root/virtualization/v2";

        /// <summary>
        /// Returns every processor the namespace exposes; rows are filtered in code afterwards, not
        /// in the query.
        /// </summary>
        static readonly string Win32_Processor_query = @"SELECT * From Win32_Processor";

        /// <summary>
        /// The Caption filter keeps only virtual machine rows of Msvm_ComputerSystem. The summary
        /// methods append an AND Name clause to this text when a single VM is requested.
        /// </summary>
        static readonly string Msvm_ComputerSystem_query = @"SELECT * FROM Msvm_ComputerSystem WHERE Caption='Virtual Machine'";

        /// <summary>
        /// The query has no filter. Adapter rows are matched to a VM afterwards by the server part
        /// of their __PATH.
        /// </summary>
        static readonly string Msvm_GuestNetworkAdapterConfiguration_query = "SELECT * FROM Msvm_GuestNetworkAdapterConfiguration";

        /// <summary>
        /// Adds one HyperVInstanceEntry per matching host processor to the list that data hands
        /// out, and returns a count from the chosen transport. On the CIM route topNumber caps the
        /// entries added, with 0 meaning no cap.
        /// </summary>
        public static int GetHostProcessorInfoList(HyperVData data, DraroTecRequest wmiContext, string fieldInHost, string overloadspolicy, int topNumber)
        {
            // An empty overloadspolicy, or an SSH connection to a non-Windows system, sends the
            // call to CIM. Only a non-empty policy on any other connection uses System.Management.
            if(Common.IsStringEmptyOrNull(overloadspolicy) || WeldeFenGlobalVal.IsRemoteWithSSHTransportAndIsNotWindows())
            {
                return GetHostProcessorInfoList_winrm(data, wmiContext, fieldInHost, topNumber);
            }
            return GetHostProcessorInfoList_wmi(data, wmiContext, fieldInHost, topNumber);
        }

        /// <summary>
        /// Reads Win32_Processor through CIM, skips a leading run of rows given by GetProcessLimit,
        /// and stops once topNumber entries have been added. The returned value counts skipped rows
        /// plus added entries, not added entries alone.
        /// </summary>
        public static int GetHostProcessorInfoList_winrm(HyperVData data, DraroTecRequest wmiContext, string fieldInHost, int topNumber)
        {
            // The resource URI combines the chosen namespace with the server name taken from the
            // request. The session comes from the same request, so both describe the same host.
            string resourceUri = BuildCimNamespaceUri(data.NSVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, GetCimServerName(wmiContext));
            CimSession cimSession = GetRemoteCimSession(wmiContext);
            IEnumerable<CimInstance> queryInstance = QueryCimInstances(cimSession, resourceUri, Win32_Processor_query);

            // added counts entries created in this call and drives the topNumber cap. counter also
            // includes the rows passed over by the process limit, and counter is what the method
            // returns.
            int added = 0;
            int counter = 0;
            string vmName = string.Empty;
            foreach(CimInstance instance in queryInstance)
            {
                // While a non-zero process limit has not been reached, rows are consumed without
                // being examined. Example: limit 2, topNumber 3 and six matching rows. Rows 1-2
                // are skipped (counter 2), rows 3-5 are added (counter 5, added 3), row 6 hits the
                // break, and 5 is returned. Once added rows push counter past the limit, skipping
                // cannot resume. Rows that fail the filters below increment neither counter, so
                // they do not use up the skip.
                if(GetProcessLimit(wmiContext) != 0L && counter < GetProcessLimit(wmiContext))
                {
                    counter++;
                    continue;
                }
                else if(topNumber != 0 && added >= topNumber)
                {
                    break;
                }

                string record = instance.CimInstanceProperties["Name"].Value?.ToString() ?? "";
                // A missing SystemName becomes an empty string. The value is trimmed so it
                // compares cleanly with fieldInHost below.
                vmName = instance.CimInstanceProperties["SystemName"].Value == null ? string.Empty : instance.CimInstanceProperties["SystemName"].Value.ToString()!.Trim();

                // Rows whose DeviceID equals the SystemName are left out. A null DeviceID throws
                // here, and the exception ends the whole enumeration.
                if(vmName != instance.CimInstanceProperties["DeviceID"].Value.ToString())
                {
                    // An empty fieldInHost keeps every row. Otherwise the trimmed value must equal
                    // the system name ignoring case, so " HostA " matches "hosta".
                    if(Common.IsStringEmptyOrNull(fieldInHost) || string.Equals(fieldInHost.Trim(), vmName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        string name = instance.CimInstanceProperties["DeviceID"].Value.ToString()!;
                        // Architecture is read twice: once turned into text through
                        // GetProcessorArhitectureString (9 gives "x64") and once kept as the raw
                        // code.
                        string procArhitecture = GetProcessorArhitectureString(Convert.ToUInt16(instance.CimInstanceProperties["Architecture"].Value.ToString()));
                        ushort architecture = Convert.ToUInt16(instance.CimInstanceProperties["Architecture"].Value.ToString());
                        string status = GetProcessorStatusString(Convert.ToUInt16(instance.CimInstanceProperties["EnabledState"].Value.ToString()));
                        // Availability is wrapped in a one-element array, so
                        // GetProcessorTypeString only maps the first value and never appends a
                        // family part. A missing property converts to 0, which maps to an empty
                        // string.
                        string processorType = GetProcessorTypeString(new ushort[] { Convert.ToUInt16(instance.CimInstanceProperties["Availability"]?.Value) });

                        string clockSpeed;
                        // A clock speed of 2400 becomes "2400 MHz". Null or 0 leaves the text
                        // empty, so an unknown speed is not shown as "0 MHz".
                        if(instance.CimInstanceProperties["MaxClockSpeed"].Value != null && Convert.ToUInt64(instance.CimInstanceProperties["MaxClockSpeed"].Value.ToString()) != 0UL)
                        {
                            clockSpeed = Convert.ToUInt64(instance.CimInstanceProperties["MaxClockSpeed"].Value.ToString()) + " MHz";
                        }
                        else
                        {
                            clockSpeed = string.Empty;
                        }

                        // Each timestamp stays null when its property is null. Otherwise
                        // CimDateTimeToDateTime turns it into local time, or into
                        // DateTime.MinValue if the value is not a DateTime.
                        DateTime? creationDateTime = instance.CimInstanceProperties["CreationDateTime"].Value != null
                            ? new DateTime?(CimDateTimeToDateTime(instance.CimInstanceProperties["CreationDateTime"].Value))
                            : null;
                        DateTime? configurationChangeDate = instance.CimInstanceProperties["TimeOfLastConfigurationChange"].Value != null
                            ? new DateTime?(CimDateTimeToDateTime(instance.CimInstanceProperties["TimeOfLastConfigurationChange"].Value))
                            : null;
                        DateTime? stateChangeDate = instance.CimInstanceProperties["TimeOfLastStateChange"].Value != null
                            ? new DateTime?(CimDateTimeToDateTime(instance.CimInstanceProperties["TimeOfLastStateChange"].Value))
                            : null;

                        int? loadPercentage;
                        // A load of 0 is stored as null, the same as a missing value, so a fully
                        // idle processor looks the same as one with no reading.
                        if(instance.CimInstanceProperties["LoadPercentage"].Value == null || Convert.ToUInt64(instance.CimInstanceProperties["LoadPercentage"].Value.ToString()) == 0UL)
                        {
                            loadPercentage = null;
                        }
                        else
                        {
                            loadPercentage = Convert.ToInt32(instance.CimInstanceProperties["LoadPercentage"].Value.ToString());
                        }

                        // The entry is appended to the list that data returns. The method itself
                        // reports only a count, so callers read the entries from data.
                        List<HyperVInstanceEntry> entries = data.GetProcessorInstanceEntries();
                        HyperVInstanceEntry hyperVHostProcessorEntry = new HyperVInstanceEntry();
                        hyperVHostProcessorEntry.SetProcessorName(name);
                        hyperVHostProcessorEntry.SetProcessorArchitecture(procArhitecture);
                        hyperVHostProcessorEntry.SetProcessorArchitectureCode(architecture);
                        hyperVHostProcessorEntry.SetProcessorStatus(status);
                        hyperVHostProcessorEntry.SetProcessorType(processorType);
                        hyperVHostProcessorEntry.SetProcessorClockSpeed(clockSpeed);
                        hyperVHostProcessorEntry.SetCreationDate(creationDateTime);
                        hyperVHostProcessorEntry.SetConfigurationChangeDate(configurationChangeDate);
                        hyperVHostProcessorEntry.SetStateChangeDate(stateChangeDate);
                        hyperVHostProcessorEntry.SetProcessorUsage(loadPercentage);
                        hyperVHostProcessorEntry.SetVMName(vmName);
                        entries.Add(hyperVHostProcessorEntry);

                        // Both counters grow together for each added entry, so counter exceeds
                        // added by exactly the number of skipped rows.
                        counter++;
                        added++;
                    }
                }
            }
            // With a process limit of 0 this equals the number of entries added.
            return counter;
        }


        /// <summary>
        /// Reads Win32_Processor through System.Management with the same filters and field
        /// conversions as the CIM variant. It has no process-limit skip and no topNumber cap, and
        /// it returns the number of entries added.
        /// </summary>
        public static int GetHostProcessorInfoList_wmi(HyperVData data, DraroTecRequest wmiContext, string fieldInHost, int topNumber)
        {
            // System.Management works only on Windows, so any other platform gets
            // PlatformNotSupportedException before a scope is built.
            if(!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }
            int added = 0;
            string wmiNamespace = data.NSVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1;
            ManagementScope scope = CreateManagementScope(wmiContext, wmiNamespace);
            ObjectQuery query = new ObjectQuery(Win32_Processor_query);
            // The searcher and the collection are disposed explicitly inside try blocks that
            // ignore errors, and again when their using blocks end.
            using(ManagementObjectSearcher searcher = CreateManagementObjectSearcher(wmiContext, wmiNamespace, scope, query))
            {
                using(ManagementObjectCollection processors = searcher.Get())
                {
                    string vmName = string.Empty;
                    foreach(ManagementObject processor in processors)
                    {
                        vmName = processor["SystemName"] == null ? string.Empty : processor["SystemName"].ToString()!.Trim();

                        if(vmName != processor["DeviceID"].ToString())
                        {
                            // This is the CIM route's filter written as a double negative. An
                            // empty fieldInHost keeps every row; otherwise the trimmed,
                            // lower-cased value must equal the lower-cased system name.
                            if(Common.IsStringEmptyOrNull(fieldInHost) || !(fieldInHost.Trim().ToLower() != vmName.ToLower()))
                            {
                                string name = processor["DeviceID"].ToString()!;
                                string procArhitecture = GetProcessorArhitectureString(Convert.ToUInt16(processor["Architecture"].ToString()));
                                ushort architecture = Convert.ToUInt16(processor["Architecture"].ToString());
                                string status = GetProcessorStatusString(Convert.ToUInt16(processor["EnabledState"].ToString()));
                                string processorType = GetProcessorTypeString(new ushort[] { Convert.ToUInt16(processor["Availability"]) });

                                string clockSpeed;
                                if(processor["MaxClockSpeed"] != null && Convert.ToUInt64(processor["MaxClockSpeed"].ToString()) != 0UL)
                                {
                                    clockSpeed = Convert.ToUInt64(processor["MaxClockSpeed"].ToString()) + " MHz";
                                }
                                else
                                {
                                    clockSpeed = string.Empty;
                                }

                                // System.Management returns these times as DMTF strings, so
                                // WMIDateStringToDateTime parses them instead of the CIM DateTime
                                // conversion.
                                DateTime? creationDateTime = processor["CreationDateTime"] != null
                                    ? new DateTime?(WMIDateStringToDateTime(processor["CreationDateTime"]))
                                    : null;
                                DateTime? configurationChangeDate = processor["TimeOfLastConfigurationChange"] != null
                                    ? new DateTime?(WMIDateStringToDateTime(processor["TimeOfLastConfigurationChange"]))
                                    : null;
                                DateTime? stateChangeDate = processor["TimeOfLastStateChange"] != null
                                    ? new DateTime?(WMIDateStringToDateTime(processor["TimeOfLastStateChange"]))
                                    : null;

                                int? loadPercentage;
                                if(processor["LoadPercentage"] != null && Convert.ToUInt64(processor["LoadPercentage"].ToString()) != 0UL)
                                {
                                    loadPercentage = Convert.ToInt32(processor["LoadPercentage"].ToString());
                                }
                                else
                                {
                                    loadPercentage = null;
                                }

                                List<HyperVInstanceEntry> entries = data.GetProcessorInstanceEntries();
                                HyperVInstanceEntry hyperVHostProcessorEntry = new HyperVInstanceEntry();
                                hyperVHostProcessorEntry.SetProcessorName(name);
                                hyperVHostProcessorEntry.SetProcessorArchitecture(procArhitecture);
                                hyperVHostProcessorEntry.SetProcessorArchitectureCode(architecture);
                                hyperVHostProcessorEntry.SetProcessorStatus(status);
                                hyperVHostProcessorEntry.SetProcessorType(processorType);
                                hyperVHostProcessorEntry.SetProcessorClockSpeed(clockSpeed);
                                hyperVHostProcessorEntry.SetCreationDate(creationDateTime);
                                hyperVHostProcessorEntry.SetConfigurationChangeDate(configurationChangeDate);
                                hyperVHostProcessorEntry.SetStateChangeDate(stateChangeDate);
                                hyperVHostProcessorEntry.SetProcessorUsage(loadPercentage);
                                hyperVHostProcessorEntry.SetVMName(vmName);
                                entries.Add(hyperVHostProcessorEntry);

                                // Only rows that pass both filters count toward the returned
                                // value.
                                added++;
                            }
                        }
                    }
                    try
                    {
                        processors.Dispose();
                    }
                    catch
                    {
                    }
                }
                try
                {
                    searcher.Dispose();
                }
                catch
                {
                }
            }
            return added;
        }

        /// <summary>
        /// Returns one VM_SummaryInformation per virtual machine, or only the one named vmName, and
        /// puts any exception text into sResult. An empty ClusterName or an SSH connection to a
        /// non-Windows system selects CIM; otherwise System.Management is used.
        /// </summary>
        public static List<VM_SummaryInformation> GetSummaryInformationList(string ClusterName, HyperVData context, DraroTecRequest wmiContext, string vmName, out string sResult)
        {
            if(Common.IsStringEmptyOrNull(ClusterName) || WeldeFenGlobalVal.IsRemoteWithSSHTransportAndIsNotWindows())
            {
                return GetSummaryInformationList_winrm(context, wmiContext, vmName, out sResult);
            }
            return GetSummaryInformationList_wmi(context, wmiContext, vmName, out sResult);
        }

        /// <summary>
        /// Builds summaries from Msvm_ComputerSystem properties read directly. An exception that
        /// escapes the per-field handlers, for example from the session or the query, stops the
        /// loop and puts its text into sResult. The summaries already built are still returned, so
        /// a partial list can come back together with a non-empty sResult.
        /// </summary>
        public static List<VM_SummaryInformation> GetSummaryInformationList_winrm(HyperVData context, DraroTecRequest wmiContext, string vmName, out string sResult)
        {
            sResult = "";
            string query = Msvm_ComputerSystem_query;
            List<VM_SummaryInformation> summaryList = new List<VM_SummaryInformation>();
            try
            {
                if(!Common.IsStringEmptyOrNull(vmName))
                {
                    // Backslashes are escaped first so the backslashes added for quotes are not
                    // doubled again: a'b becomes a\'b and a\b becomes a\\b.
                    string escapedVmName = vmName.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'");
                    // The name goes inside double quotes, so the filter reads Caption='Virtual
                    // Machine' AND Name= "escaped name" and matches one VM.
                    query = query + @" AND Name= """ + escapedVmName + @"""";
                }
                string resourceUri = BuildCimNamespaceUri(context.NSVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, GetCimServerName(wmiContext));
                CimSession cimSession = GetRemoteCimSession(wmiContext);
                IEnumerable<CimInstance> queryInstance = QueryCimInstances(cimSession, resourceUri, query);

                foreach(CimInstance virtualSystem in queryInstance)
                {
                    string computerName = "";
                    // Every property is read in its own try block. A missing or unconvertible
                    // value leaves that field at its default (empty string, 0, false or null), and
                    // the rest of the summary is still filled.
                    try
                    {
                        // __PATH has the form \\server\namespace:class.key. Removing every doubled
                        // backslash and taking the text before the first remaining backslash
                        // yields the server part, so \\HV01\root\virtualization\v2:... gives HV01.
                        string classPath = virtualSystem.CimInstanceProperties["__PATH"].Value == null ? string.Empty : virtualSystem.CimInstanceProperties["__PATH"].Value.ToString()!.Trim();
                        classPath = classPath.Replace(@"\\", "");
                        computerName = classPath.Split('\\', StringSplitOptions.None)[0];
                    }
                    catch
                    {
                    }
                    DateTime? creationTime = null;
                    try
                    {
                        creationTime = virtualSystem.CimInstanceProperties["CreationTime"].Value != null
                            ? new DateTime?(CimDateTimeToDateTime(virtualSystem.CimInstanceProperties["CreationTime"].Value))
                            : null;
                    }
                    catch
                    {
                    }
                    string version = "";
                    try
                    {
                        version = virtualSystem.CimInstanceProperties["Version"].Value == null ? string.Empty : virtualSystem.CimInstanceProperties["Version"].Value.ToString()!.Trim();
                    }
                    catch
                    {
                    }
                    string guestOperatingSystem = "";
                    try
                    {
                        guestOperatingSystem = virtualSystem.CimInstanceProperties["GuestOperatingSystem"].Value == null ? string.Empty : virtualSystem.CimInstanceProperties["GuestOperatingSystem"].Value.ToString()!.Trim();
                    }
                    catch
                    {
                    }
                    string vmGuid = "";
                    try
                    {
                        // vmGuid is the fourth colon-separated part of InstanceID. With fewer
                        // parts the index throws and vmGuid stays empty.
                        vmGuid = virtualSystem.CimInstanceProperties["InstanceID"].Value == null ? string.Empty : virtualSystem.CimInstanceProperties["InstanceID"].Value.ToString()!.Split(':', StringSplitOptions.None)[3];
                    }
                    catch
                    {
                    }
                    string notes = "";
                    try
                    {
                        // Line breaks in the notes are flattened to spaces here; the
                        // System.Management variant keeps them.
                        notes = (virtualSystem.CimInstanceProperties["Notes"].Value?.ToString() ?? "").Replace("\r\n", " ");
                    }
                    catch
                    {
                    }
                    ushort processorLoad = 0;
                    try
                    {
                        processorLoad = Convert.ToUInt16(virtualSystem.CimInstanceProperties["ProcessorLoad"].Value.ToString());
                    }
                    catch
                    {
                    }
                    // The cast succeeds only when the property holds a ushort array; anything else
                    // leaves the history null.
                    ushort[]? processorLoadHistory = null;
                    try
                    {
                        processorLoadHistory = (ushort[])virtualSystem.CimInstanceProperties["ProcessorLoadHistory"].Value;
                    }
                    catch
                    {
                    }
                    string heartbeat = "";
                    try
                    {
                        // A numeric heartbeat is turned into text by GetHeartbeatStatus. When the
                        // value is missing, "" fails Convert.ToInt32; in that case, or for any
                        // non-number, the raw property text is stored instead.
                        heartbeat = GetHeartbeatStatus(Convert.ToInt32(virtualSystem.CimInstanceProperties["Heartbeat"].Value?.ToString() ?? ""));
                    }
                    catch
                    {
                        heartbeat = virtualSystem.CimInstanceProperties["Heartbeat"].Value?.ToString() ?? "";
                    }
                    int availableMemoryBuffer = 0;
                    try
                    {
                        availableMemoryBuffer = Convert.ToInt32(virtualSystem.CimInstanceProperties["AvailableMemoryBuffer"].Value?.ToString() ?? "");
                    }
                    catch
                    {
                    }
                    bool memorySpansNumaNodes = false;
                    try
                    {
                        memorySpansNumaNodes = Convert.ToBoolean(virtualSystem.CimInstanceProperties["MemorySpansPhysicalNumaNodes"].Value?.ToString() ?? "");
                    }
                    catch
                    {
                    }
                    long memUsage = 0L;
                    try
                    {
                        memUsage = Convert.ToInt64(virtualSystem.CimInstanceProperties["MemoryUsage"].Value?.ToString() ?? "");
                    }
                    catch
                    {
                    }
                    // Memory demand is usage scaled by the share that is not available: usage 4096
                    // with MemoryAvailable 25 gives 4096 * 75 / 100 = 3072. A MemoryAvailable of
                    // int.MaxValue, or one outside int range, leaves demand at 0. This step uses
                    // the memUsage read just above, which is 0 if that read failed.
                    long memoryDemand = 0L;
                    try
                    {
                        long memAvailable = Convert.ToInt32(virtualSystem.CimInstanceProperties["MemoryAvailable"].Value?.ToString() ?? "");
                        if(memAvailable != int.MaxValue)
                        {
                            memoryDemand = memUsage * (100L - memAvailable) / 100L;
                        }
                    }
                    catch
                    {
                    }

                    VM_SummaryInformation summary = new VM_SummaryInformation();
                    // The name is the server part of __PATH, and that name is what the heartbeat
                    // methods later match on.
                    summary.SetSummaryInformationName(computerName);
                    summary.SetCreationTime(creationTime);
                    summary.SetVersion(version);
                    summary.SetGuestOperatingSystem(guestOperatingSystem);
                    summary.SetVmGuid(vmGuid);
                    summary.SetNotes(notes);
                    summary.SetProcessorLoad(processorLoad);
                    summary.SetProcessorLoadHistory(processorLoadHistory);
                    summary.SetHeartBeatStatus(heartbeat);
                    summary.SetMemoryDemand(memoryDemand);
                    summary.SetAvailableMemoryBuffer(availableMemoryBuffer);
                    summary.SetMemoryUsage(memUsage);
                    summary.SetMemorySpansPhysicalNumaNodes(memorySpansNumaNodes);
                    summaryList.Add(summary);
                }
            }
            catch(Exception exp)
            {
                // The exception's full ToString, stack trace included, goes into sResult, and the
                // remaining VMs are not read.
                sResult = @$"Exception in GetSummaryInformationList(): {exp}";
            }

            return summaryList;
        }

        /// <summary>
        /// Asks Msvm_VirtualSystemManagementService.GetSummaryInformation about the one VM at
        /// VMCimPath and returns a list with at most one summary, named after that path. Any
        /// exception, including a missing service or missing setting data, leaves the list empty
        /// and puts the text into sResult.
        /// </summary>
        public static List<VM_SummaryInformation> GetSummaryInformationListFromCluster_wmi(HyperVData context, DraroTecRequest wmiContext, string VMCimPath, out string sResult)
        {
            if(!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            sResult = "";
            List<VM_SummaryInformation> summaryList = new List<VM_SummaryInformation>();

            try
            {
                ManagementScope scope = CreateManagementScope(wmiContext, context.NSVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);
                // The service and the setting data are both looked up in the same scope, so they
                // come from the same namespace.
                ManagementObject managementService = GetServiceObject(scope, @"Msvm_VirtualSystemManagementService");
                // GetVirtualSystemSettingData returns null when the VM has no related setting
                // data. Reading its Path below then throws, and the outer catch reports it.
                ManagementObject settingData = GetVirtualSystemSettingData(VMCimPath, scope);
                ManagementObject[] settings = new ManagementObject[1];
                settings[0] = settingData;

                ManagementBaseObject parameters = managementService.GetMethodParameters(@"GetSummaryInformation");
                // The method takes setting-data paths rather than objects, so each object's
                // Path.Path string is copied into a parallel array of the same length.
                string[] settingDataPaths = new string[settings.Length];
                for(int i = 0; i < settingDataPaths.Length; i++)
                {
                    settingDataPaths[i] = settings[i].Path.Path;
                }
                // Slot i holds i for 0 to 199. Slots 5, 6 and 7 keep the array default 0, so 0
                // appears four times and codes 5 to 7 are never requested.
                uint[] requestedInformation = new uint[200];
                for(uint i = 0; i < 200; i++)
                {
                    if(i != 5 && i != 6 && i != 7)
                    {
                        requestedInformation[i] = i;
                    }
                }
                parameters.SetPropertyValue(@"SettingData", settingDataPaths);
                parameters.SetPropertyValue(@"RequestedInformation", requestedInformation);

                // Null options means the System.Management defaults are used. The call returns the
                // method's output parameters as one object.
                ManagementBaseObject outParams = managementService.InvokeMethod(@"GetSummaryInformation", parameters, null);

                // The summary is named after VMCimPath, unlike the query-based variants, which use
                // the server part of __PATH.
                VM_SummaryInformation summary = new VM_SummaryInformation();
                summary.SetSummaryInformationName(VMCimPath);

                // Any ReturnValue other than 0 skips the property copy. The summary is still
                // returned, carrying only its name.
                if((uint)outParams[@"ReturnValue"] == 0)
                {
                    ManagementBaseObject[] objs = (ManagementBaseObject[])outParams["SummaryInformation"];
                    // All returned objects write into the same summary, so with several objects
                    // the later values overwrite earlier ones. Conversions in these cases have no
                    // try block of their own: one failing value sends the whole method to the
                    // outer catch, and the summary is not added.
                    foreach(ManagementBaseObject obj in objs)
                    {
                        foreach(PropertyData propertyData in obj.Properties)
                        {
                            switch(propertyData.Name)
                            {
                                case @"AvailableMemoryBuffer":
                                    summary.SetAvailableMemoryBuffer(Convert.ToInt64(obj[@"AvailableMemoryBuffer"]?.ToString() ?? ""));
                                    break;
                                case @"CreationTime":
                                    DateTime? creationTime = WMIDateStringToDateTime(obj[@"CreationTime"]);
                                    summary.SetCreationTime(creationTime);
                                    break;
                                case @"GuestOperatingSystem":
                                    summary.SetGuestOperatingSystem(obj[@"GuestOperatingSystem"]?.ToString() ?? "");
                                    break;
                                case @"Heartbeat":
                                    string heartbeat = GetHeartbeatStatus(Convert.ToInt32(obj[@"Heartbeat"]?.ToString() ?? ""));
                                    summary.SetHeartBeatStatus(heartbeat);
                                    break;
                                // Demand is computed in this case and reads MemoryUsage itself, so
                                // the result does not depend on whether MemoryUsage was enumerated
                                // first. Usage 2048 with 50 available gives 1024; int.MaxValue or
                                // a failed conversion leaves 0.
                                case @"MemoryAvailable":
                                    long memoryDemand = 0L;
                                    try
                                    {
                                        long usage = Convert.ToInt64(obj[@"MemoryUsage"]?.ToString() ?? "");
                                        long memAvailable = Convert.ToInt64(obj[@"MemoryAvailable"]?.ToString() ?? "");
                                        if(memAvailable != int.MaxValue)
                                        {
                                            memoryDemand = usage * (100L - memAvailable) / 100L;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    summary.SetMemoryDemand(memoryDemand);
                                    break;
                                case @"MemorySpansPhysicalNumaNodes":
                                    bool spansNumaNodes = Convert.ToBoolean(obj[@"MemorySpansPhysicalNumaNodes"]?.ToString() ?? "");
                                    summary.SetMemorySpansPhysicalNumaNodes(spansNumaNodes);
                                    break;
                                case @"MemoryUsage":
                                    long memUsage = Convert.ToInt64(obj[@"MemoryUsage"]?.ToString() ?? "");
                                    summary.SetMemoryUsage(memUsage);
                                    break;
                                case @"Notes":
                                    string noteStr = obj[@"Notes"]?.ToString() ?? "";
                                    noteStr = noteStr.Replace("\r\n", " ");
                                    summary.SetNotes(noteStr);
                                    break;
                                case @"ProcessorLoad":
                                    ushort processorLoad = Convert.ToUInt16(obj[@"ProcessorLoad"]?.ToString() ?? "");
                                    summary.SetProcessorLoad(processorLoad);
                                    break;
                                case @"ProcessorLoadHistory":
                                    ushort[]? processorLoadHistory = (ushort[])obj[@"ProcessorLoadHistory"];
                                    summary.SetProcessorLoadHistory(processorLoadHistory);
                                    break;
                                case @"Version":
                                    summary.SetVersion(obj[@"Version"]?.ToString() ?? "");
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // This is only a debug message. sResult stays empty, so callers see a
                    // successful call with a summary that carries little more than its name.
                    WeldeFenDisplayFunc.DisplayDebugInfo(@"We couldn't get the write-lock required to retrieve *some* virtual machine properties but still return the ones we've got.\n");
                }

                // Reached only when every step above succeeded; the catch path does not get here.
                parameters.Dispose();
                outParams.Dispose();

                summaryList.Add(summary);
            }
            catch(Exception exp)
            {
                // On this path summaryList is returned empty, because the Add above comes last.
                sResult = @$"Exception in GetSummaryInformationListFromCluster(): {exp}";
            }

            return summaryList;
        }

        /// <summary>
        /// Produces the same result shape as the CIM variant, reading through a
        /// ManagementObjectSearcher. Notes keep their line breaks, and the searcher and collection
        /// are disposed inside the try.
        /// </summary>
        public static List<VM_SummaryInformation> GetSummaryInformationList_wmi(HyperVData context, DraroTecRequest wmiContext, string vmName, out string sResult)
        {
            if(!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            sResult = "";
            string queryString = Msvm_ComputerSystem_query;
            List<VM_SummaryInformation> summaryList = new List<VM_SummaryInformation>();

            try
            {
                if(!Common.IsStringEmptyOrNull(vmName))
                {
                    string escapedVmName = vmName.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'");
                    queryString = queryString + @" AND Name= """ + escapedVmName + @"""";
                }
                string wmiNamespace = context.NSVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1;
                ManagementScope scope = CreateManagementScope(wmiContext, wmiNamespace);
                ObjectQuery query = new ObjectQuery(queryString);
                using(ManagementObjectSearcher searcher = CreateManagementObjectSearcher(wmiContext, wmiNamespace, scope, query))
                {
                    using(ManagementObjectCollection systems = searcher.Get())
                    {
                        foreach(ManagementObject system in systems)
                        {
                            string computerName = "";
                            try
                            {
                                string classPath = system["__PATH"] == null ? string.Empty : system["__PATH"].ToString()!.Trim();
                                classPath = classPath.Replace(@"\\", "");
                                computerName = classPath.Split('\\', StringSplitOptions.None)[0];
                            }
                            catch
                            {
                            }
                            DateTime? creationTime = null;
                            try
                            {
                                creationTime = system["CreationTime"] != null
                                    ? new DateTime?(WMIDateStringToDateTime(system["CreationTime"]))
                                    : null;
                            }
                            catch
                            {
                            }
                            string version = "";
                            try
                            {
                                version = system["Version"] == null ? string.Empty : system["Version"].ToString()!.Trim();
                            }
                            catch
                            {
                            }
                            string guestOperatingSystem = "";
                            try
                            {
                                guestOperatingSystem = system["GuestOperatingSystem"] == null ? string.Empty : system["GuestOperatingSystem"].ToString()!.Trim();
                            }
                            catch
                            {
                            }
                            string vmGuid = "";
                            try
                            {
                                vmGuid = system["InstanceID"] == null ? string.Empty : system["InstanceID"].ToString()!.Split(':', StringSplitOptions.None)[3];
                            }
                            catch
                            {
                            }
                            string notes = "";
                            try
                            {
                                // Unlike the CIM variant, CR LF pairs stay in the notes.
                                notes = system["Notes"]?.ToString() ?? "";
                            }
                            catch
                            {
                            }
                            ushort processorLoad = 0;
                            try
                            {
                                processorLoad = Convert.ToUInt16(system["ProcessorLoad"].ToString());
                            }
                            catch
                            {
                            }
                            ushort[]? processorLoadHistory = null;
                            try
                            {
                                processorLoadHistory = (ushort[])system["ProcessorLoadHistory"];
                            }
                            catch
                            {
                            }
                            string heartbeat = "";
                            try
                            {
                                heartbeat = GetHeartbeatStatus(Convert.ToInt32(system["Heartbeat"]?.ToString() ?? ""));
                            }
                            catch
                            {
                                heartbeat = system["Heartbeat"]?.ToString() ?? "";
                            }
                            int availableMemoryBuffer = 0;
                            try
                            {
                                availableMemoryBuffer = Convert.ToInt32(system["AvailableMemoryBuffer"]?.ToString() ?? "");
                            }
                            catch
                            {
                            }
                            bool memorySpansNumaNodes = false;
                            try
                            {
                                memorySpansNumaNodes = Convert.ToBoolean(system["MemorySpansPhysicalNumaNodes"]?.ToString() ?? "");
                            }
                            catch
                            {
                            }
                            long memUsage = 0L;
                            try
                            {
                                memUsage = Convert.ToInt64(system["MemoryUsage"]?.ToString() ?? "");
                            }
                            catch
                            {
                            }
                            long memoryDemand = 0L;
                            try
                            {
                                // Same demand formula as the CIM variant; the usage is taken from
                                // memUsage above.
                                long memAvailable = Convert.ToInt32(system["MemoryAvailable"]?.ToString() ?? "");
                                if(memAvailable != int.MaxValue)
                                {
                                    memoryDemand = memUsage * (100L - memAvailable) / 100L;
                                }
                            }
                            catch
                            {
                            }

                            VM_SummaryInformation summary = new VM_SummaryInformation();
                            summary.SetSummaryInformationName(computerName);
                            summary.SetCreationTime(creationTime);
                            summary.SetVersion(version);
                            summary.SetGuestOperatingSystem(guestOperatingSystem);
                            summary.SetVmGuid(vmGuid);
                            summary.SetNotes(notes);
                            summary.SetProcessorLoad(processorLoad);
                            summary.SetProcessorLoadHistory(processorLoadHistory);
                            summary.SetHeartBeatStatus(heartbeat);
                            summary.SetMemoryDemand(memoryDemand);
                            summary.SetAvailableMemoryBuffer(availableMemoryBuffer);
                            summary.SetMemoryUsage(memUsage);
                            summary.SetMemorySpansPhysicalNumaNodes(memorySpansNumaNodes);
                            summaryList.Add(summary);
                        }
                        // Disposed explicitly with errors ignored, then again by the using block.
                        try
                        {
                            systems.Dispose();
                        }
                        catch
                        {
                        }
                    }
                    try
                    {
                        searcher.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
            catch(Exception exp)
            {
                sResult = @$"Exception in GetSummaryInformationList(): {exp}";
            }

            // On failure, sResult carries the exception text and the list holds the VMs read
            // before the failure.
            return summaryList;
        }

        /// <summary>
        /// Maps the Heartbeat code: 2 to "OK", 6 to "Error", 12 to "No Contact", 13 to "No
        /// Communication", and every other value to "Unknown".
        /// </summary>
        static string GetHeartbeatStatus(int status)
        {
            switch(status)
            {
                case 2:
                    return "OK";
                case 6:
                    return "Error";
                case 12:
                    return "No Contact";
                case 13:
                    return "No Communication";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Returns one VM_NetworkInformation per guest network adapter configuration, optionally
        /// limited to rows whose __PATH server part equals VMCimPath. The transport is chosen by
        /// the same rule as the other dispatchers, keyed on clusterName.
        /// </summary>
        public static List<VM_NetworkInformation> GetVMNetworkAdapterList(HyperVData context, DraroTecRequest wmiContext, string VMCimPath, string clusterName)
        {
            if(Common.IsStringEmptyOrNull(clusterName) || WeldeFenGlobalVal.IsRemoteWithSSHTransportAndIsNotWindows())
            {
                return GetVMNetworkAdapterList_winrm(context, wmiContext, VMCimPath);
            }
            return GetVMNetworkAdapterList_wmi(context, wmiContext, VMCimPath);
        }

        /// <summary>
        /// Enumerates the collection once, filters each row by path, then reads it field by field;
        /// a field that fails is left empty or false.
        /// </summary>
        public static List<VM_NetworkInformation> GetVMNetworkAdapterList_wmi(HyperVData context, DraroTecRequest wmiContext, string VMCimPath)
        {
            if(!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            List<VM_NetworkInformation> networkInfoList = new List<VM_NetworkInformation>();
            string computerName = "";
            string wmiNamespace = context.NSVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1;
            ManagementScope scope = CreateManagementScope(wmiContext, wmiNamespace);
            ObjectQuery query = new ObjectQuery(Msvm_GuestNetworkAdapterConfiguration_query);
            using(ManagementObjectSearcher searcher = CreateManagementObjectSearcher(wmiContext, wmiNamespace, scope, query))
            {
                using(ManagementObjectCollection systems = searcher.Get())
                {
                    foreach(ManagementObject system in systems)
                    {
                        try
                        {
                            // A missing __PATH gives an empty string. The name is then empty too,
                            // and the row survives the filter only when VMCimPath is also empty.
                            string classPath = system["__PATH"]?.ToString() ?? "";

                            classPath = classPath.Replace(@"\\", "");
                            computerName = classPath.Split('\\', StringSplitOptions.None)[0];
                            // The comparison is exact and case-sensitive, and an empty VMCimPath
                            // keeps every adapter. A failure while splitting the path skips the
                            // row rather than adding one with no owner.
                            if(!Common.IsStringEmptyOrNull(VMCimPath) && computerName != VMCimPath)
                            {
                                continue;
                            }
                        }
                        catch
                        {
                            continue;
                        }

                        // Multi-valued properties are joined with this two-character separator:
                        // addresses a and b become "a%cb", a single value has no separator, and a
                        // null array leaves an empty string.
                        string separator = "%c";
                        string ipAddress = "";
                        try
                        {
                            // If the property is not a string array the cast throws and the field
                            // stays empty.
                            string[] ipAddresses = (string[])system["IPAddresses"];
                            if(ipAddresses != null)
                            {
                                ipAddress = String.Join(separator, ipAddresses);
                            }
                        }
                        catch
                        {
                        }

                        string subnet = "";
                        try
                        {
                            string[] subnets = (string[])system["Subnets"];
                            if(subnets != null)
                            {
                                subnet = String.Join(separator, subnets);
                            }
                        }
                        catch
                        {
                        }

                        string macAddress = "";
                        try
                        {
                            string[] addresses = (string[])system["Address"];
                            if(addresses != null)
                            {
                                macAddress = String.Join(separator, addresses);
                            }
                        }
                        catch
                        {
                        }

                        string caption = "";
                        try
                        {
                            string[] captions = (string[])system["Caption"];
                            if(captions != null)
                            {
                                caption = String.Join(separator, captions);
                            }
                        }
                        catch
                        {
                        }

                        bool enabled = false;
                        try
                        {
                            // A null DHCPEnabled becomes "", which Convert.ToBoolean rejects, so
                            // the flag defaults to false.
                            enabled = Convert.ToBoolean(system["DHCPEnabled"]?.ToString() ?? "");
                        }
                        catch
                        {
                        }

                        VM_NetworkInformation networkInfo = new VM_NetworkInformation();
                        networkInfo.SetVmIPAddress(ipAddress);
                        networkInfo.SetEnabled(enabled);
                        networkInfo.SetSubnet(subnet);
                        // The server part of __PATH is what gets stored as the VM CIM path.
                        networkInfo.SetVmCimPath(computerName);
                        networkInfo.SetVmMACAddress(macAddress);
                        networkInfo.SetCaption(caption);
                        networkInfoList.Add(networkInfo);
                    }
                    try
                    {
                        systems.Dispose();
                    }
                    catch
                    {
                    }
                }
                try
                {
                    searcher.Dispose();
                }
                catch
                {
                }
                // The return sits inside the searcher's using block, so the searcher is disposed
                // as the list is handed back.
                return networkInfoList;
            }
        }

        /// <summary>
        /// CIM version of the adapter listing, with the same path filter, separator and defaults.
        /// Nothing wraps the session or the query, so their errors reach the caller.
        /// </summary>
        public static List<VM_NetworkInformation> GetVMNetworkAdapterList_winrm(HyperVData context, DraroTecRequest wmiContext, string VMCimPath)
        {
            List<VM_NetworkInformation> networkInfoList = new List<VM_NetworkInformation>();
            string computerName = "";
            string resourceUri = BuildCimNamespaceUri(context.NSVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, GetCimServerName(wmiContext));
            CimSession cimSession = GetRemoteCimSession(wmiContext);
            IEnumerable<CimInstance> queryInstance = QueryCimInstances(cimSession, resourceUri, Msvm_GuestNetworkAdapterConfiguration_query);

            foreach(CimInstance instance in queryInstance)
            {
                try
                {
                    string classPath = instance.CimInstanceProperties["__PATH"].Value?.ToString() ?? "";

                    classPath = classPath.Replace(@"\\", "");
                    computerName = classPath.Split('\\', StringSplitOptions.None)[0];
                    // Same exact comparison as the System.Management variant; a path that cannot
                    // be split skips the adapter.
                    if(!Common.IsStringEmptyOrNull(VMCimPath) && computerName != VMCimPath)
                    {
                        continue;
                    }
                }
                catch
                {
                    continue;
                }

                string separator = "%c";
                string ipAddress = "";
                try
                {
                    string[] ipAddresses = (string[])instance.CimInstanceProperties["IPAddresses"].Value;
                    if(ipAddresses != null)
                    {
                        ipAddress = String.Join(separator, ipAddresses);
                    }
                }
                catch
                {
                }

                string subnet = "";
                try
                {
                    string[] subnets = (string[])instance.CimInstanceProperties["Subnets"].Value;
                    if(subnets != null)
                    {
                        subnet = String.Join(separator, subnets);
                    }
                }
                catch
                {
                }

                string macAddress = "";
                try
                {
                    string[] addresses = (string[])instance.CimInstanceProperties["Address"].Value;
                    if(addresses != null)
                    {
                        macAddress = String.Join(separator, addresses);
                    }
                }
                catch
                {
                }

                string caption = "";
                try
                {
                    string[] captions = (string[])instance.CimInstanceProperties["Caption"].Value;
                    if(captions != null)
                    {
                        caption = String.Join(separator, captions);
                    }
                }
                catch
                {
                }

                bool enabled = false;
                try
                {
                    enabled = Convert.ToBoolean(instance.CimInstanceProperties["DHCPEnabled"].Value?.ToString() ?? "");
                }
                catch
                {
                }

                VM_NetworkInformation networkInfo = new VM_NetworkInformation();
                networkInfo.SetVmIPAddress(ipAddress);
                networkInfo.SetEnabled(enabled);
                networkInfo.SetSubnet(subnet);
                networkInfo.SetVmCimPath(computerName);
                networkInfo.SetVmMACAddress(macAddress);
                networkInfo.SetCaption(caption);
                networkInfoList.Add(networkInfo);
            }
            return networkInfoList;
        }

        /// <summary>
        /// Linear search using Common.IsEqual on the summary name. When names repeat, the first
        /// match wins; null means the list has no summary for that VM.
        /// </summary>
        static VM_SummaryInformation? findMatchedVM(List<VM_SummaryInformation> list, string name)
        {
            foreach(VM_SummaryInformation item in list)
            {
                if(Common.IsEqual(item.GetName(), name))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Updates heartbeat, state, CPU and cluster health on summaries already in
        /// summaryInformation. VMs that are not in the list are ignored, and nothing is added. The
        /// transport choice is keyed on ClusterName as in GetSummaryInformationList, so passing the
        /// same ClusterName to both keeps them on one transport.
        /// </summary>
        public static void GetVmHeartBeatStatusFromHost(string ClusterName, HyperVData data, DraroTecRequest wmiContext, List<VM_SummaryInformation> summaryInformation)
        {
            if(Common.IsStringEmptyOrNull(ClusterName) || WeldeFenGlobalVal.IsRemoteWithSSHTransportAndIsNotWindows())
            {
                GetVmHeartBeatStatusFromHost_winrm(data, wmiContext, summaryInformation);
                return;
            }
            GetVmHeartBeatStatusFromHost_wmi(data, wmiContext, summaryInformation);
        }

        /// <summary>
        /// Walks every VM row on the host and finds the summary with the same name. That name is
        /// the server part of __PATH, which is the name the query-based summary methods assign. The
        /// live values are then written into that summary.
        /// </summary>
        public static void GetVmHeartBeatStatusFromHost_wmi(HyperVData data, DraroTecRequest wmiContext, List<VM_SummaryInformation> summaryInformation)
        {
            if(!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            // Declared outside the loop. Every row that reaches the field reads has just
            // reassigned it to a non-null match, because rows without a match continue first.
            VM_SummaryInformation? summary = null;
            string wmiNamespace = data.NSVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1;
            ManagementScope scope = CreateManagementScope(wmiContext, wmiNamespace);
            // Same text as Msvm_ComputerSystem_query, repeated as a literal.
            ObjectQuery query = new ObjectQuery(@"SELECT * FROM Msvm_ComputerSystem WHERE Caption='Virtual Machine'");
            using(ManagementObjectSearcher searcher = CreateManagementObjectSearcher(wmiContext, wmiNamespace, scope, query))
            {
                using(ManagementObjectCollection systems = searcher.Get())
                {
                    foreach(ManagementObject system in systems)
                    {
                        string computerName = "";
                        try
                        {
                            string classPath = system["__PATH"]?.ToString() ?? "";
                            // The name is the path prefix before the first single backslash, as in
                            // the summary methods; an empty name skips the row.
                            computerName = classPath.Replace(@"\\", "").Split('\\', StringSplitOptions.None)[0];
                            if(Common.IsStringEmptyOrNull(computerName))
                            {
                                continue;
                            }
                            summary = findMatchedVM(summaryInformation, computerName);
                            if(summary == null)
                            {
                                continue;
                            }
                        }
                        catch
                        {
                            continue;
                        }

                        long heartbeat = 0;
                        try
                        {
                            // Heartbeat is stored twice from the same property, through
                            // SetHeartBeat here and SetHeartBeatValue below. A null value converts
                            // from "" and throws, so neither setter is called.
                            heartbeat = Convert.ToInt64(system["Heartbeat"] == null ? string.Empty : system["Heartbeat"].ToString()!.Trim());
                            summary.SetHeartBeat(heartbeat);
                        }
                        catch
                        {
                        }
                        bool isOtherState = false;
                        try
                        {
                            // isOtherState is true only for EnabledState 1. Any failure leaves it
                            // false, which steers the health decision below to the OverCommit
                            // check.
                            isOtherState = Convert.ToUInt16(system["EnabledState"].ToString()) == 1;
                            summary.SetIsOtherState(isOtherState);
                        }
                        catch
                        {
                        }

                        long heartbeatValue = 0;
                        try
                        {
                            heartbeatValue = Convert.ToInt64(system["Heartbeat"] == null ? string.Empty : system["Heartbeat"].ToString()!.Trim());
                            summary.SetHeartBeatValue(heartbeatValue);
                        }
                        catch
                        {
                        }

                        long pctCpu = 0;
                        try
                        {
                            // A missing ProcessorLoad leaves the percentage unset on the summary.
                            pctCpu = Convert.ToInt64(system["ProcessorLoad"] == null ? string.Empty : system["ProcessorLoad"].ToString()!.Trim());
                            summary.SetPercentCPU(pctCpu);
                        }
                        catch
                        {
                        }

                        // In the other state, a true EnabledState gives "OK (Application
                        // Communicated)". Otherwise the stored heartbeat value decides: negative
                        // gives "No Communication", above 80 gives "Error", and 0 to 80 gives
                        // "OK", so 90 gives "Error" and 40 gives "OK". Outside the other state,
                        // IsOverCommit gives "OverCommit". Any other completed path, including a
                        // heartbeat value equal to int.MaxValue, stores an empty string.
                        try
                        {
                            string csHealth = "";
                            if(isOtherState)
                            {
                                bool hBeat = Convert.ToBoolean(system["EnabledState"]?.ToString() ?? "");
                                if(hBeat)
                                {
                                    csHealth = "OK (Application Communicated)";
                                }
                                else if(summary != null)
                                {
                                    // Reads back the value stored on the summary, which is the one
                                    // set above when the heartbeat parsed.
                                    long hBeatValue = summary.GetHeartBeatValue();
                                    if(hBeatValue != int.MaxValue)
                                    {
                                        csHealth = hBeatValue < 0 ? "No Communication" : hBeatValue > 80 ? "Error" : "OK";
                                    }
                                }
                            }
                            else if(summary != null && summary.IsOverCommit())
                            {
                                csHealth = "OverCommit";
                            }

                            // Stored even when empty, so each pass replaces any earlier health
                            // text on the summary.
                            summary.SetClusterHealthStatus(csHealth);
                        }
                        catch(Exception)
                        {
                        }
                    }
                    try
                    {
                        systems.Dispose();
                    }
                    catch
                    {
                    }
                }
                try
                {
                    searcher.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// CIM version with the same matching and health rules. The session and the query are
        /// created outside any try, so their errors reach the caller.
        /// </summary>
        public static void GetVmHeartBeatStatusFromHost_winrm(HyperVData data, DraroTecRequest wmiContext, List<VM_SummaryInformation> summaryInformation)
        {
            VM_SummaryInformation? summary = null;
            string resourceUri = BuildCimNamespaceUri(data.NSVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, GetCimServerName(wmiContext));
            CimSession cimSession = GetRemoteCimSession(wmiContext);
            IEnumerable<CimInstance> queryInstance = QueryCimInstances(cimSession, resourceUri, @"SELECT * FROM Msvm_ComputerSystem WHERE Caption='Virtual Machine'");

            foreach(CimInstance instance in queryInstance)
            {
                string computerName = "";
                try
                {
                    // A null __PATH yields an empty name, and the row is skipped.
                    string classPath = instance.CimInstanceProperties["__PATH"].Value == null ? string.Empty : instance.CimInstanceProperties["__PATH"].Value.ToString()!.Trim();
                    computerName = classPath.Replace(@"\\", "").Split('\\', StringSplitOptions.None)[0];
                    if(Common.IsStringEmptyOrNull(computerName))
                    {
                        continue;
                    }
                    summary = findMatchedVM(summaryInformation, computerName);
                    if(summary == null)
                    {
                        continue;
                    }
                }
                catch
                {
                    continue;
                }

                long heartbeat = 0;
                try
                {
                    heartbeat = Convert.ToInt64(instance.CimInstanceProperties["Heartbeat"].Value == null ? string.Empty : instance.CimInstanceProperties["Heartbeat"].Value.ToString()!.Trim());
                    summary.SetHeartBeat(heartbeat);
                }
                catch
                {
                }
                bool isOtherState = false;
                try
                {
                    // A null EnabledState converts from "" and throws, leaving isOtherState false.
                    isOtherState = Convert.ToUInt16(instance.CimInstanceProperties["EnabledState"].Value == null ? string.Empty : instance.CimInstanceProperties["EnabledState"].Value.ToString()!.Trim()) == 1;
                    summary.SetIsOtherState(isOtherState);
                }
                catch
                {
                }

                long heartbeatValue = 0;
                try
                {
                    heartbeatValue = Convert.ToInt64(instance.CimInstanceProperties["Heartbeat"].Value == null ? string.Empty : instance.CimInstanceProperties["Heartbeat"].Value.ToString()!.Trim());
                    summary.SetHeartBeatValue(heartbeatValue);
                }
                catch
                {
                }

                long pctCpu = 0;
                try
                {
                    pctCpu = Convert.ToInt64(instance.CimInstanceProperties["ProcessorLoad"].Value == null ? string.Empty : instance.CimInstanceProperties["ProcessorLoad"].Value.ToString()!.Trim());
                    summary.SetPercentCPU(pctCpu);
                }
                catch
                {
                }

                try
                {
                    string csHealth = "";
                    if(isOtherState)
                    {
                        bool hBeat = Convert.ToBoolean(instance.CimInstanceProperties["EnabledState"].Value == null ? string.Empty : instance.CimInstanceProperties["EnabledState"].Value.ToString()!.Trim());
                        if(hBeat)
                        {
                            csHealth = "OK (Application Communicated)";
                        }
                        else if(summary != null)
                        {
                            long hBeatValue = summary.GetHeartBeatValue();
                            if(hBeatValue != int.MaxValue)
                            {
                                csHealth = hBeatValue < 0 ? "No Communication" : hBeatValue > 80 ? "Error" : "OK";
                            }
                        }
                    }
                    else if(summary != null && summary.IsOverCommit())
                    {
                        csHealth = "OverCommit";
                    }

                    summary.SetClusterHealthStatus(csHealth);
                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// Parses each string of xmldata as XML. When it finds a usable SVSP value and a non-empty
        /// companion text, it appends the pair to key and value at the same index, so the two lists
        /// stay aligned. A null array adds nothing, and malformed XML throws XmlException out of
        /// the method because nothing here catches it.
        /// </summary>
        static void ExtractFileLocations(string[] xmldata, List<string> key, List<string> value)
        {
            if(xmldata != null)
            {
                // The bound Length - 1 leaves the last string unparsed, so a one-element array
                // parses nothing.
                for(int i = 0; i < xmldata.Length - 1; i++)
                {
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(xmldata[i] ?? "");
                    // Selecting from the document node finds the root element only when it is
                    // named SVSP.
                    XmlNode? st = document.SelectSingleNode("SVSP");
                    if(st != null)
                    {
                        string d = "";
                        // Only an element with exactly one child is read, and that child's Value
                        // is the text only for a text node. An element child, or several children,
                        // yields no text, and the entry is skipped.
                        if(st.ChildNodes.Count == 1)
                        {
                            d = st.ChildNodes[0]!.Value!;
                        }
                        if(!Common.IsStringEmptyOrNull(d))
                        {
                            string w = document.SelectSingleNode("_oldfileserverdata_")!.InnerText;
                            if(!Common.IsStringEmptyOrNull(w))
                            {
                                key.Add(w);
                                value.Add(d);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string for every instance.
        /// </summary>
        string GetVMFileLocation()
        {
            return "";
        }

        /// <summary>
        /// Maps a Win32_Processor Architecture code to a name: 0 gives "x86" and 9 gives "x64". An
        /// unmapped code such as 4 comes back as its decimal text "4". Codes 10 and 32770 both give
        /// "Hitachi H8S".
        /// </summary>
        static string GetProcessorArhitectureString(UInt16 status)
        {
            string state = string.Empty;

            switch(status)
            {
                case 0:
                    state = "x86";
                    break;
                case 1:
                    state = "MIPS";
                    break;
                case 2:
                    state = "Alpha";
                    break;
                case 3:
                    state = "PowerPC";
                    break;
                case 5:
                    state = "ARM";
                    break;
                case 6:
                    state = "ia64";
                    break;
                case 7:
                    state = "NEC V850";
                    break;
                case 8:
                    state = "Hitachi H8/300";
                    break;
                case 9:
                    state = "x64";
                    break;
                case 10:
                    state = "Hitachi H8S";
                    break;
                case 32768:
                    state = "Hitachi H8/300H";
                    break;
                case 32769:
                    state = "Super-H/SH";
                    break;
                case 32770:
                    state = "Hitachi H8S";
                    break;
                case 32771:
                    state = "Motorola 88000";
                    break;
                case 32773:
                    state = "TMS470";
                    break;
                case 32774:
                    state = "TMS320";
                    break;
                case 32776:
                    state = "Motorola 68HC11";
                    break;
                case 32777:
                    state = "Motorola MCORE";
                    break;
                default:
                    state = status.ToString();
                    break;
            }

            return state;
        }

        /// <summary>
        /// Maps EnabledState: 5 to "Active", 20 to "Stopping", 25 to "Stopped". Any other value
        /// comes back as its number in text, so 2 gives "2".
        /// </summary>
        static string GetProcessorStatusString(UInt16 status)
        {
            string state = string.Empty;

            switch(status)
            {
                case 5:
                    state = "Active";
                    break;
                case 20:
                    state = "Stopping";
                    break;
                case 25:
                    state = "Stopped";
                    break;
                default:
                    state = status.ToString();
                    break;
            }

            return state;
        }

        /// <summary>
        /// Turns a code array into a vendor name, optionally followed by a family. An empty array
        /// gives "", the first element picks the vendor, and a second element adds "/family". For
        /// example {15, 0x8005} gives "X86-64/Core i7".
        /// </summary>
        static string GetProcessorTypeString(ushort[] status)
        {
            string state = string.Empty;

            if(status.Length == 0)
            {
                return state;
            }

            ushort first = status[0];

            // An unmapped first code leaves state empty, so {7} gives "".
            switch(first)
            {
                case 2:
                    state = "Intel";
                    break;
                case 3:
                    state = "AMD";
                    break;
                case 5:
                    state = "Cyrix";
                    break;
                case 10:
                    state = "Sparc";
                    break;
                case 11:
                    state = "Itanium";
                    break;
                case 15:
                    state = "X86-64";
                    break;
            }

            // With a first code of 2 the second element is ignored, so {2, 0x8003} gives "Intel"
            // alone.
            if(status.Length == 1 || status[0] == 2)
            {
                return state;
            }

            // An unmapped second code adds nothing. An unmapped first code with a mapped second
            // gives only the suffix, such as "/Xeon".
            switch(status[1])
            {
                case 0x8000:
                    state += "/Core 2";
                    break;
                case 0x8001:
                    state += "/Pentium 4";
                    break;
                case 0x8002:
                    state += "/Pentium";
                    break;
                case 0x8003:
                    state += "/Xeon";
                    break;
                case 0x8004:
                    state += "/Multi-core Xeon";
                    break;
                case 0x8005:
                    state += "/Core i7";
                    break;
                case 0x8006:
                    state += "/Core i5";
                    break;
            }

            return state;
        }

        /// <summary>
        /// Converts a CIM property value into local time. A null or non-DateTime value gives
        /// DateTime.MinValue instead of throwing.
        /// </summary>
        static DateTime CimDateTimeToDateTime(System.Object WMIDateTime)
        {
            if(WMIDateTime == null)
            {
                return DateTime.MinValue;
            }
            // The as cast yields null for any boxed type other than DateTime, so strings are not
            // parsed here.
            DateTime? d = WMIDateTime as DateTime?;
            if(!d.HasValue)
            {
                return DateTime.MinValue;
            }
            // ToLocalTime treats a value of Unspecified kind as UTC, so such values are shifted by
            // the local offset.
            return d.Value.ToLocalTime();
        }

        /// <summary>
        /// Parses a 25-character DMTF time string (yyyymmddHHMMSS.mmmmmmsUUU) into local time.
        /// Null, non-string, empty or wrongly sized input returns DateTime.MinValue.
        /// </summary>
        static DateTime WMIDateStringToDateTime(System.Object WMIDateTime)
        {
            int year, month, day, hour, minute, second, millisec;
            // These defaults apply to any field that is not decimal: the current year, month 1,
            // day 1, and 00:00:00.000. Only the parts that parse replace them.
            DateTime dt = DateTime.Now;
            year = dt.Year;
            month = 1;
            day = 1;
            hour = 0;
            minute = 0;
            second = 0;
            millisec = 0;

            string? stringWMIDateTime;
            if(WMIDateTime == null)
            {
                return DateTime.MinValue;
            }
            stringWMIDateTime = WMIDateTime as String;
            if(Common.IsStringEmptyOrNull(stringWMIDateTime))
            {
                return DateTime.MinValue;
            }
            // Only the fixed DMTF width is accepted; any other length returns DateTime.MinValue
            // before slicing.
            if(stringWMIDateTime!.Length != 25)
            {
                return DateTime.MinValue;
            }

            // Fixed positions: 0-3 year, 4-5 month, 6-7 day, 8-9 hour, 10-11 minute, 12-13 second;
            // position 14 is the dot.
            string str = stringWMIDateTime.Substring(0, 4);
            if(Common.IsDecimalString(str))
                year = Convert.ToInt32(str);
            str = stringWMIDateTime.Substring(4, 2);
            if(Common.IsDecimalString(str))
                month = Convert.ToInt32(str);
            str = stringWMIDateTime.Substring(6, 2);
            if(Common.IsDecimalString(str))
                day = Convert.ToInt32(str);
            str = stringWMIDateTime.Substring(8, 2);
            if(Common.IsDecimalString(str))
                hour = Convert.ToInt32(str);
            str = stringWMIDateTime.Substring(10, 2);
            if(Common.IsDecimalString(str))
                minute = Convert.ToInt32(str);
            str = stringWMIDateTime.Substring(12, 2);
            if(Common.IsDecimalString(str))
                second = Convert.ToInt32(str);
            // Only the first three of the six fractional digits are used, so ".123456" gives 123
            // ms. The UTC offset at positions 21-24 is never read.
            str = stringWMIDateTime.Substring(15, 3);
            if(Common.IsDecimalString(str))
                millisec = Convert.ToInt32(str);

            // The DateTime is created with Unspecified kind, so ToLocalTime treats the parsed
            // fields as UTC. Out-of-range parts such as month 13 make the constructor throw
            // ArgumentOutOfRangeException to the caller.
            return new DateTime(year, month, day, hour, minute, second, millisec).ToLocalTime();
        }

        /// <summary>
        /// Returns the first Msvm_VirtualSystemSettingData linked to the named VM through
        /// Msvm_SettingsDefineState, or null when none is linked.
        /// </summary>
        static ManagementObject GetVirtualSystemSettingData(string vmName, ManagementScope scope)
        {
            if(!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }
            ManagementObject virtualMachine = GetManagementObject(vmName, scope);
            // The GetRelated arguments are: the related class, the association class, no
            // qualifiers, SettingData as the related object's role, ManagedElement as this
            // object's role, and false for class definitions only.
            ManagementObjectCollection settings = virtualMachine.GetRelated("Msvm_VirtualSystemSettingData", "Msvm_SettingsDefineState", null, null, "SettingData", "ManagedElement", false, null);
            ManagementObject settingData = null!;
            // Only the first related object is taken, in whatever order WMI returns them.
            foreach(ManagementObject mo in settings)
            {
                settingData = mo;
                break;
            }
            // null! only silences the compiler's nullability warning; callers get a real null when
            // the loop found nothing.
            return settingData;
        }
    }
}
