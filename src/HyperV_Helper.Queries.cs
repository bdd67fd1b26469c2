/*
 * Reads Hyper-V virtual machine data from the WMI virtualization namespaces and turns it into
 * entry objects: instance state, summary figures, guest network settings and memory settings. Each
 * kind of data has a dispatcher that picks one of two paths. The System.Management path is used
 * when the provider is exactly "Simple" or the host reports a server OS; otherwise the CIM session
 * path runs. Both paths send the same query text and fill the same fields, and
 * data.NamespaceVersion chooses the V1 or V2 namespace for every query. The memory methods must
 * run after a summary method: they match memory settings rows to that list by VM id and read
 * MemoryDemand and MemorySpansPhysicalNumaNodes from it. Private helpers map numeric status codes
 * to text and convert CIM and DMTF timestamps to local time.
 */
using Microsoft.Management.Infrastructure;
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Module.Helper;
using DraroTec.ManagementEndpoint.Module.HyperV;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Xml;

internal partial class HyperV_Helper
{
    /// <summary>
    /// Namespace used when data.NamespaceVersion is anything other than V2; every query in this
    /// class chooses between this path and HyperVNamespaceV2 with the same test.
    /// </summary>
    private static readonly string HyperVNamespaceV1 = @"root\virtualization";
    private static readonly string HyperVNamespaceV2 = @"root\virtualization\v2";
    /// <summary>
    /// Query text shared by both instance paths; each returned row is filtered in code rather than
    /// by a WHERE clause.
    /// </summary>
    private static readonly string wmi_HyperV_Query = "SELECT * FROM Msvm_ComputerSystem";
    /// <summary>
    /// Base summary query; both summary paths append a WHERE Name clause to it when a VM filter is
    /// given.
    /// </summary>
    private static readonly string wmi_VM_Summary_Query = "SELECT * FROM Msvm_SummaryInformation";
    /// <summary>
    /// Query for guest network adapter rows; the network methods filter the rows in code by the VM
    /// id parsed from InstanceID.
    /// </summary>
    private static readonly string wmi_VM_Network_Query = "SELECT * FROM Msvm_GuestNetworkAdapterConfiguration";

    /// <summary>
    /// Returns the number of entries appended to data.InstanceEntries. The provider test is an
    /// exact, case-sensitive match, so "simple" still takes the CIM path unless the server-OS flag
    /// is set.
    /// </summary>
    public static int Hyper_InstancesVM(HyperVData data, DraroTecRequest request, string vmFilter, string provider, int maximumRecords)
    {
        if ((provider == "Simple") || DraroTec.Version.IsOSServer)
            return Hyper_InstancesVM_Simple(data, request, vmFilter, maximumRecords);

        return Hyper_InstancesVM_Fill(data, request, vmFilter, maximumRecords);
    }

    /// <summary>
    /// Pages through the VM rows. The first request.Offset raw rows are skipped before any
    /// filtering, and at most maximumRecords entries are added, where 0 means no limit. For
    /// example, with Offset 2 and maximumRecords 3, rows one and two are skipped, and the loop
    /// stops once three entries have been appended. The returned count equals the number of entries
    /// added to data.InstanceEntries by this call.
    /// </summary>
    public static int Hyper_InstancesVM_Fill(HyperVData data, DraroTecRequest request, string vmFilter, int maximumRecords)
    {
        CimSession cimSession = null;
        IEnumerable<CimInstance> cIMInstances = null;
        int lReturnedCount = 0;
        int lRecordCount = 0;
        string vmId;

        // The namespace path is built from the chosen namespace and request.ComputerName, while
        // the session comes from the whole request; both are handed to CimManager for the
        // synchronous query.
        string namespaceName = CimManager.GetNamespacePath((data.NamespaceVersion == HyperVData.NamespaceVersions.V2) ? HyperVNamespaceV2 : HyperVNamespaceV1, request.ComputerName);
        cimSession = CimManager.CreateCimSession(request);
        cIMInstances = CimManager.QueryInstanceSync(cimSession, namespaceName, wmi_HyperV_Query);
        foreach (CimInstance cimInstance in cIMInstances)
        {
            // Skipped rows count toward the offset even when they would later fail the filters, so
            // the offset counts raw query rows, not returned entries.
            if (request.Offset != 0 && lRecordCount < request.Offset)
            {
                ++lRecordCount;
                continue;
            }
            // The limit is checked before the filters, so the loop breaks as soon as the
            // added-entry count reaches maximumRecords.
            if (maximumRecords != 0 && lReturnedCount >= maximumRecords)
                break;

            // A null Name gives an empty id rather than an exception; ElementName is read without
            // a null check and throws if it is missing.
            vmId = cimInstance.CimInstanceProperties["Name"].Value != null ? cimInstance.CimInstanceProperties["Name"].Value.ToString().Trim() : string.Empty;
            // A row whose Name equals its ElementName is skipped, so only rows whose id differs
            // from their display name become entries.
            if (vmId == cimInstance.CimInstanceProperties["ElementName"].Value.ToString())
                continue;
            // The filter is matched against the id (Name), not the display name, after trimming
            // the filter and ignoring case under the current culture.
            if (!string.IsNullOrEmpty(vmFilter) && !string.Equals(vmFilter.Trim(), vmId, StringComparison.CurrentCultureIgnoreCase))
                continue;

            string vmName = cimInstance.CimInstanceProperties["ElementName"].Value.ToString();
            // EnabledState is kept twice: as text from HyperV_Status and as the raw number in
            // enabledState, so callers can read either.
            string stateText = HyperV_Status(Convert.ToUInt16(cimInstance.CimInstanceProperties["EnabledState"].Value.ToString()));
            ushort enabledState = Convert.ToUInt16(cimInstance.CimInstanceProperties["EnabledState"].Value.ToString());
            string health = HyperV_Health(Convert.ToUInt16(cimInstance.CimInstanceProperties["HealthState"].Value.ToString()));
            // The cast requires OperationalStatus to arrive as a ushort array;
            // HyperV_OperationalStatus turns an empty array into an empty string.
            string status = HyperV_OperationalStatus((ushort[])cimInstance.CimInstanceProperties["OperationalStatus"].Value);

            // Uptime stays empty when the value is missing or zero. Otherwise it is formatted as
            // days.hh:mm:ss; for example, 90061000 ms is 90061 s, which is 1 day plus 3661 s,
            // giving "1.01:01:01".
            string upTime = string.Empty;
            if (cimInstance.CimInstanceProperties["OnTimeInMilliseconds"].Value != null)
            {
                if (Convert.ToUInt64(cimInstance.CimInstanceProperties["OnTimeInMilliseconds"].Value.ToString()) != 0)
                {
                    TimeSpan onTime = TimeSpan.FromMilliseconds(Convert.ToUInt64(cimInstance.CimInstanceProperties["OnTimeInMilliseconds"].Value.ToString()));
                    upTime = onTime.ToString(@"d\.hh\:mm\:ss");
                }
            }

            // On the CIM path the timestamps arrive as DateTime values, so Hyper_DateTime_FromCim
            // is used here, whereas the WMI path parses DMTF strings.
            DateTime? installDate = cimInstance.CimInstanceProperties["InstallDate"].Value != null ? Hyper_DateTime_FromCim(cimInstance.CimInstanceProperties["InstallDate"].Value) : null;
            DateTime? lastStateChange = cimInstance.CimInstanceProperties["TimeOfLastStateChange"].Value != null ? Hyper_DateTime_FromCim(cimInstance.CimInstanceProperties["TimeOfLastStateChange"].Value) : null;
            DateTime? lastConfigurationChange = cimInstance.CimInstanceProperties["TimeOfLastConfigurationChange"].Value != null ? Hyper_DateTime_FromCim(cimInstance.CimInstanceProperties["TimeOfLastConfigurationChange"].Value) : null;

            // A missing or zero ProcessID leaves ProcessId null, so a zero id is never stored.
            int? processId = null;
            if (cimInstance.CimInstanceProperties["ProcessID"].Value != null && Convert.ToUInt64(cimInstance.CimInstanceProperties["ProcessID"].Value.ToString()) != 0)
                processId = Convert.ToInt32(cimInstance.CimInstanceProperties["ProcessID"].Value.ToString());

            HyperVInstanceEntry entry = new HyperVInstanceEntry();
            entry.VmName = vmName;
            entry.State = stateText;
            entry.EnabledState = enabledState;
            entry.Health = health;
            entry.OperationalStatus = status;
            entry.UpTime = upTime;
            entry.InstallDate = installDate;
            entry.TimeOfLastStateChange = lastStateChange;
            entry.TimeOfLastConfigurationChange = lastConfigurationChange;
            entry.ProcessId = processId;
            entry.VmId = vmId;
            data.InstanceEntries.Add(entry);

            ++lReturnedCount;
        }
        return lReturnedCount;
    }

    /// <summary>
    /// Does the same paging and filtering as Hyper_InstancesVM_Fill through System.Management. It
    /// throws PlatformNotSupportedException before any query when the process is not on Windows.
    /// </summary>
    public static int Hyper_InstancesVM_Simple(HyperVData data, DraroTecRequest request, string vmFilter, int maximumRecords)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            throw new PlatformNotSupportedException();

        int lReturnedCount = 0;
        int lRecordCount = 0;

        string namespaceName = (data.NamespaceVersion == HyperVData.NamespaceVersions.V2) ? HyperVNamespaceV2 : HyperVNamespaceV1;
        // CreateScope receives a path template with a {0} placeholder followed by the namespace,
        // together with the request.
        ManagementScope scope = ManagementObjectFactory.CreateScope(request, @"\\{0}\" + namespaceName);
        ObjectQuery query = new ObjectQuery(wmi_HyperV_Query);
        // The searcher comes from ManagementObjectSearcherCache, keyed by the call with the
        // request, namespace, scope and query rather than created here.
        using (ManagementObjectSearcher searcher = ManagementObjectSearcherCache.GetSearcher(request, namespaceName, scope, query))
        {
            using (ManagementObjectCollection managementObjectCollection = searcher.Get())
            {
                string vmId = string.Empty;
                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    if (request.Offset != 0 && lRecordCount < request.Offset)
                    {
                        ++lRecordCount;
                        continue;
                    }
                    if (maximumRecords != 0 && lReturnedCount >= maximumRecords)
                        break;

                    // vmId is declared outside the loop but reassigned for every row that passes
                    // the offset and limit checks.
                    vmId = managementObject["Name"] != null ? managementObject["Name"].ToString().Trim() : string.Empty;
                    if (vmId == managementObject["ElementName"].ToString())
                        continue;
                    // Unlike the CIM path, this comparison lowercases both sides with ToLower,
                    // which uses the current culture; the filter is still matched against the id.
                    if (!string.IsNullOrEmpty(vmFilter) && vmFilter.Trim().ToLower() != vmId.ToLower())
                        continue;

                    string vmName = managementObject["ElementName"].ToString();
                    string stateText = HyperV_Status(Convert.ToUInt16(managementObject["EnabledState"].ToString()));
                    ushort enabledState = Convert.ToUInt16(managementObject["EnabledState"].ToString());
                    string health = HyperV_Health(Convert.ToUInt16(managementObject["HealthState"].ToString()));
                    string status = HyperV_OperationalStatus((ushort[])managementObject["OperationalStatus"]);

                    string upTime = string.Empty;
                    if (managementObject["OnTimeInMilliseconds"] != null)
                    {
                        if (Convert.ToUInt64(managementObject["OnTimeInMilliseconds"].ToString()) != 0)
                        {
                            TimeSpan onTime = TimeSpan.FromMilliseconds(Convert.ToUInt64(managementObject["OnTimeInMilliseconds"].ToString()));
                            upTime = onTime.ToString(@"d\.hh\:mm\:ss");
                        }
                    }

                    DateTime? installDate = managementObject["InstallDate"] != null ? Hyper_DateTime_FromWmi(managementObject["InstallDate"]) : null;
                    DateTime? lastStateChange = managementObject["TimeOfLastStateChange"] != null ? Hyper_DateTime_FromWmi(managementObject["TimeOfLastStateChange"]) : null;
                    DateTime? lastConfigurationChange = managementObject["TimeOfLastConfigurationChange"] != null ? Hyper_DateTime_FromWmi(managementObject["TimeOfLastConfigurationChange"]) : null;

                    int? processId = null;
                    if (managementObject["ProcessID"] != null && Convert.ToUInt64(managementObject["ProcessID"].ToString()) != 0)
                        processId = Convert.ToInt32(managementObject["ProcessID"].ToString());

                    HyperVInstanceEntry entry = new HyperVInstanceEntry();
                    entry.VmName = vmName;
                    entry.State = stateText;
                    entry.EnabledState = enabledState;
                    entry.Health = health;
                    entry.OperationalStatus = status;
                    entry.UpTime = upTime;
                    entry.InstallDate = installDate;
                    entry.TimeOfLastStateChange = lastStateChange;
                    entry.TimeOfLastConfigurationChange = lastConfigurationChange;
                    entry.ProcessId = processId;
                    entry.VmId = vmId;
                    data.InstanceEntries.Add(entry);

                    ++lReturnedCount;
                }

                // The collection is disposed here inside a catch-all, and again by the enclosing
                // using when its block ends; an exception from this extra call is swallowed.
                try
                {
                    managementObjectCollection.Dispose();
                }
                catch
                {
                }
            }

            // The searcher gets the same treatment: an explicit Dispose whose exceptions are
            // ignored, followed by the using statement's own Dispose.
            try
            {
                searcher.Dispose();
            }
            catch
            {
            }
        }
        return lReturnedCount;
    }

    /// <summary>
    /// Returns one VM_SummaryInformation per matching summary row and reports failures through
    /// error instead of throwing. The dispatch rule is the same as Hyper_InstancesVM.
    /// </summary>
    public static List<VM_SummaryInformation> Hyper_SummaryVM(string provider, HyperVData data, DraroTecRequest request, string vmFilter, out string error)
    {
        if ((provider == "Simple") || DraroTec.Version.IsOSServer)
            return Hyper_SummaryVM_Simple(data, request, vmFilter, out error);

        return Hyper_SummaryVM_Fill(data, request, vmFilter, out error);
    }

    /// <summary>
    /// Runs the summary query over a CIM session. A failure in building or running the query is
    /// caught by the outer handler: error gets the exception text and the entries gathered so far
    /// are returned. Each field is read in its own try, so one unreadable property leaves only that
    /// field at its default.
    /// </summary>
    public static List<VM_SummaryInformation> Hyper_SummaryVM_Fill(HyperVData data, DraroTecRequest request, string vmFilter, out string error)
    {
        CimSession session = null;
        IEnumerable<CimInstance> instances = null;
        error = "";
        string query = wmi_VM_Summary_Query;
        List<VM_SummaryInformation> list = new List<VM_SummaryInformation>();
        try
        {
            // The filter becomes a WHERE Name clause. Backslashes are doubled first and single
            // quotes are then escaped with a backslash, so a filter of ab'c yields WHERE Name =
            // 'ab\'c'.
            if (!string.IsNullOrEmpty(vmFilter))
                query = query + " WHERE Name = '" + vmFilter.Replace("\\", "\\\\").Replace("'", "\\'") + "'";

            string namespaceName = CimManager.GetNamespacePath((data.NamespaceVersion == HyperVData.NamespaceVersions.V2) ? HyperVNamespaceV2 : HyperVNamespaceV1, request.ComputerName);
            session = CimManager.CreateCimSession(request);
            instances = CimManager.QueryInstanceSync(session, namespaceName, query);
            foreach (CimInstance instance in instances)
            {
                string vmId = "";
                try
                {
                    // The id is the trimmed InstanceID with the "Microsoft:" prefix removed, cut
                    // at the first backslash; for example, "1234\Summary" without the prefix gives
                    // "1234". Split always returns at least one element, so [0] cannot go out of
                    // range.
                    string instanceId = instance.CimInstanceProperties["InstanceID"].Value != null ? instance.CimInstanceProperties["InstanceID"].Value.ToString().Trim() : string.Empty;
                    instanceId = instanceId.Replace("Microsoft:", "");
                    vmId = instanceId.Split('\\', StringSplitOptions.None)[0];
                }
                catch { }

                DateTime? creationTime = null;
                try
                {
                    creationTime = instance.CimInstanceProperties["CreationTime"].Value != null ? Hyper_DateTime_FromCim(instance.CimInstanceProperties["CreationTime"].Value) : null;
                }
                catch { }

                string version = "";
                try
                {
                    version = instance.CimInstanceProperties["Version"].Value != null ? instance.CimInstanceProperties["Version"].Value.ToString().Trim() : string.Empty;
                }
                catch { }

                string guestOperatingSystem = "";
                try
                {
                    guestOperatingSystem = instance.CimInstanceProperties["GuestOperatingSystem"].Value != null ? instance.CimInstanceProperties["GuestOperatingSystem"].Value.ToString().Trim() : string.Empty;
                }
                catch { }

                string subType = "";
                try
                {
                    // Generation is the fourth colon-separated field of VirtualSystemSubType; for
                    // "a:b:c:d" it is "d". With fewer than four fields the index throws, the catch
                    // runs and Generation stays empty.
                    subType = instance.CimInstanceProperties["VirtualSystemSubType"].Value != null ? instance.CimInstanceProperties["VirtualSystemSubType"].Value.ToString().Split(':', StringSplitOptions.None)[3] : string.Empty;
                }
                catch { }

                string notes = "";
                try
                {
                    // Line breaks in Notes become single spaces so the value stays on one line.
                    notes = (instance.CimInstanceProperties["Notes"].Value?.ToString() ?? "").Replace("\r\n", " ");
                }
                catch { }

                ushort processorLoad = 0;
                try
                {
                    // A missing ProcessorLoad makes ToString throw on null, leaving the load at 0.
                    processorLoad = Convert.ToUInt16(instance.CimInstanceProperties["ProcessorLoad"].Value.ToString());
                }
                catch { }

                ushort[] processorLoadHistory = null;
                try
                {
                    processorLoadHistory = (ushort[])instance.CimInstanceProperties["ProcessorLoadHistory"].Value;
                }
                catch { }

                string heartbeat = "";
                try
                {
                    // An empty or non-numeric Heartbeat makes Convert.ToInt32 throw a
                    // FormatException; the catch then stores the raw text, which is empty when the
                    // value is null.
                    heartbeat = HyperV_Heartbeat(Convert.ToInt32(instance.CimInstanceProperties["Heartbeat"].Value?.ToString() ?? ""));
                }
                catch
                {
                    heartbeat = instance.CimInstanceProperties["Heartbeat"].Value?.ToString() ?? "";
                }

                int availableMemoryBuffer = 0;
                try
                {
                    // A missing value becomes "", which Convert.ToInt32 rejects, so the buffer
                    // stays 0.
                    availableMemoryBuffer = Convert.ToInt32(instance.CimInstanceProperties["AvailableMemoryBuffer"].Value?.ToString() ?? "");
                }
                catch { }

                bool spansNumaNodes = false;
                try
                {
                    // Convert.ToBoolean accepts only "True" or "False" in any case; anything else,
                    // including "", leaves the flag false.
                    spansNumaNodes = Convert.ToBoolean(instance.CimInstanceProperties["MemorySpansPhysicalNumaNodes"].Value?.ToString() ?? "");
                }
                catch { }

                // MemoryUsage is read before MemoryAvailable because the next calculation needs
                // it; if it cannot be parsed, usage stays 0 and so does the derived demand.
                long memoryUsage = 0L;
                try
                {
                    memoryUsage = Convert.ToInt64(instance.CimInstanceProperties["MemoryUsage"].Value?.ToString() ?? "");
                }
                catch { }

                // The percentage is read as an int and widened to long. The value int.MaxValue is
                // treated as no reading and leaves the result at 0; otherwise the result is usage
                // * (100 - percent) / 100. For example, usage 4096 and percent 25 give 4096 * 75 /
                // 100 = 3072.
                long memoryAvailable = 0L;
                try
                {
                    long availablePercent = Convert.ToInt32(instance.CimInstanceProperties["MemoryAvailable"].Value?.ToString() ?? "");
                    if (availablePercent != int.MaxValue)
                        memoryAvailable = memoryUsage * (100L - availablePercent) / 100L;
                }
                catch { }

                VM_SummaryInformation summaryInformation = new VM_SummaryInformation();
                summaryInformation.InstanceID = vmId;
                summaryInformation.CreationTime = creationTime;
                summaryInformation.Version = version;
                summaryInformation.GuestOperatingSystem = guestOperatingSystem;
                summaryInformation.Generation = subType;
                summaryInformation.Notes = notes;
                summaryInformation.ProcessorLoad = processorLoad;
                summaryInformation.ProcessorLoadHistory = processorLoadHistory;
                summaryInformation.Heartbeat = heartbeat;
                // The derived value is stored as MemoryDemand and the raw MemoryUsage as
                // AssignedMemory; Hyper_MemoryVM later reads MemoryDemand to choose the memory
                // status.
                summaryInformation.MemoryDemand = memoryAvailable;
                summaryInformation.AvailableMemoryBuffer = availableMemoryBuffer;
                summaryInformation.AssignedMemory = memoryUsage;
                summaryInformation.MemorySpansPhysicalNumaNodes = spansNumaNodes;
                list.Add(summaryInformation);
            }
        }
        catch (Exception ex)
        {
            error = $"Failed to query virtual machine summaries: {ex}";
        }
        return list;
    }

    /// <summary>
    /// Gets summary data for one VM by calling GetSummaryInformation on the management service,
    /// with the VM resolved by name through Hyper_GetVirtualSystemSettingData. It returns a
    /// single-entry list whose InstanceID is the vmName as passed in. If any step throws, the list
    /// stays empty and error holds the exception text. It throws PlatformNotSupportedException off
    /// Windows.
    /// </summary>
    public static List<VM_SummaryInformation> Hyper_SummaryVM_Info(HyperVData data, DraroTecRequest request, string vmName, out string error)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            throw new PlatformNotSupportedException();

        error = "";
        List<VM_SummaryInformation> list = new List<VM_SummaryInformation>();
        try
        {
            ManagementScope scope = ManagementObjectFactory.CreateScope(request, @"\\{0}\" + ((data.NamespaceVersion == HyperVData.NamespaceVersions.V2) ? HyperVNamespaceV2 : HyperVNamespaceV1));
            ManagementObject managementService = ManagementHelper.GetServiceObject(scope, "Msvm_VirtualSystemManagementService");
            ManagementObject virtualSystem = Hyper_GetVirtualSystemSettingData(vmName, scope);
            // The method takes an array of settings paths. Here the array holds exactly one VM,
            // and its WMI path string is copied into settingDataPaths.
            ManagementObject[] virtualSystems = new ManagementObject[1];
            virtualSystems[0] = virtualSystem;
            ManagementBaseObject inParams = managementService.GetMethodParameters("GetSummaryInformation");
            string[] settingDataPaths = new string[virtualSystems.Length];
            for (int i = 0; i < settingDataPaths.Length; i++)
            {
                settingDataPaths[i] = virtualSystems[i].Path.Path;
            }

            // Builds a 200-element request list in which element i holds i, except elements 5, 6
            // and 7, which keep the default 0. The value 0 therefore appears four times.
            uint[] requestedInformation = new uint[200];
            for (int i = 0; i < 200; i++)
            {
                if (i != 5 && i != 6 && i != 7)
                    requestedInformation[i] = (uint)i;
            }

            inParams["SettingData"] = settingDataPaths;
            inParams["RequestedInformation"] = requestedInformation;
            ManagementBaseObject outParams = managementService.InvokeMethod("GetSummaryInformation", inParams, null);
            VM_SummaryInformation summaryInformation = new VM_SummaryInformation();
            summaryInformation.InstanceID = vmName;

            // The ReturnValue is unboxed as uint and compared with ReturnCode.Completed. Any other
            // code still adds the entry, carrying only InstanceID, and leaves error empty.
            if ((uint)outParams["ReturnValue"] == ReturnCode.Completed)
            {
                ManagementBaseObject[] summaries = (ManagementBaseObject[])outParams["SummaryInformation"];
                foreach (ManagementBaseObject summary in summaries)
                {
                    // Each property is matched by name, and properties not listed in the switch
                    // are ignored. These conversions sit outside inner try blocks, so a bad value
                    // throws to the outer catch and no entry is returned.
                    foreach (PropertyData property in summary.Properties)
                    {
                        switch (property.Name)
                        {
                            case "AvailableMemoryBuffer":
                                // Convert.ToInt64 on a null object returns 0, so a missing buffer
                                // becomes 0 rather than an error.
                                summaryInformation.AvailableMemoryBuffer = Convert.ToInt64(summary["AvailableMemoryBuffer"]);
                                break;
                            case "CreationTime":
                                // Hyper_DateTime_FromWmi expects a 25-character DMTF string and
                                // returns DateTime.MinValue for anything else.
                                summaryInformation.CreationTime = Hyper_DateTime_FromWmi(summary["CreationTime"]);
                                break;
                            case "GuestOperatingSystem":
                                summaryInformation.GuestOperatingSystem = summary["GuestOperatingSystem"]?.ToString() ?? "";
                                break;
                            case "Heartbeat":
                                summaryInformation.Heartbeat = HyperV_Heartbeat(Convert.ToInt32(summary["Heartbeat"]));
                                break;
                            // MemoryUsage is read directly from the same summary object, so the
                            // demand calculation does not depend on the order in which properties
                            // are enumerated. It uses the same formula and int.MaxValue rule as
                            // the query paths.
                            case "MemoryAvailable":
                                long memoryAvailable = 0L;
                                try
                                {
                                    long memoryUsage = Convert.ToInt64(summary["MemoryUsage"]?.ToString() ?? "");
                                    long availablePercent = Convert.ToInt64(summary["MemoryAvailable"]?.ToString() ?? "");
                                    if (availablePercent != int.MaxValue)
                                        memoryAvailable = memoryUsage * (100L - availablePercent) / 100L;
                                }
                                catch { }
                                summaryInformation.MemoryDemand = memoryAvailable;
                                break;
                            case "MemorySpansPhysicalNumaNodes":
                                summaryInformation.MemorySpansPhysicalNumaNodes = Convert.ToBoolean(summary["MemorySpansPhysicalNumaNodes"]);
                                break;
                            case "MemoryUsage":
                                summaryInformation.AssignedMemory = Convert.ToInt64(summary["MemoryUsage"]);
                                break;
                            case "Notes":
                                // Line breaks in Notes become spaces, as in the CIM query path.
                                summaryInformation.Notes = (summary["Notes"]?.ToString() ?? "").Replace("\r\n", " ");
                                break;
                            case "ProcessorLoad":
                                summaryInformation.ProcessorLoad = Convert.ToUInt16(summary["ProcessorLoad"]);
                                break;
                            case "ProcessorLoadHistory":
                                summaryInformation.ProcessorLoadHistory = (ushort[])summary["ProcessorLoadHistory"];
                                break;
                            case "Version":
                                summaryInformation.Version = summary["Version"]?.ToString() ?? "";
                                break;
                        }
                    }
                }
            }
            else
            {
                Console.WriteLine("Failed to retrieve the virtual machine summary information.");
            }

            // Both parameter objects are disposed only on the success path; an exception earlier
            // skips straight to the catch.
            inParams.Dispose();
            outParams.Dispose();
            list.Add(summaryInformation);
        }
        catch (Exception ex)
        {
            error = $"Failed to retrieve the virtual machine summary information: {ex}";
        }
        return list;
    }

    /// <summary>
    /// Same field extraction as Hyper_SummaryVM_Fill, with the same WHERE escaping, run through a
    /// cached System.Management searcher. It throws PlatformNotSupportedException off Windows;
    /// other failures set error and return the entries gathered so far.
    /// </summary>
    public static List<VM_SummaryInformation> Hyper_SummaryVM_Simple(HyperVData data, DraroTecRequest request, string vmFilter, out string error)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            throw new PlatformNotSupportedException();

        error = "";
        string queryText = wmi_VM_Summary_Query;
        List<VM_SummaryInformation> list = new List<VM_SummaryInformation>();
        try
        {
            if (!string.IsNullOrEmpty(vmFilter))
                queryText = queryText + " WHERE Name = '" + vmFilter.Replace("\\", "\\\\").Replace("'", "\\'") + "'";

            string namespaceName = (data.NamespaceVersion == HyperVData.NamespaceVersions.V2) ? HyperVNamespaceV2 : HyperVNamespaceV1;
            ManagementScope scope = ManagementObjectFactory.CreateScope(request, @"\\{0}\" + namespaceName);
            ObjectQuery query = new ObjectQuery(queryText);
            using (ManagementObjectSearcher searcher = ManagementObjectSearcherCache.GetSearcher(request, namespaceName, scope, query))
            {
                using (ManagementObjectCollection managementObjectCollection = searcher.Get())
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        string vmId = "";
                        try
                        {
                            string instanceId = managementObject["InstanceID"] != null ? managementObject["InstanceID"].ToString().Trim() : string.Empty;
                            instanceId = instanceId.Replace("Microsoft:", "");
                            vmId = instanceId.Split('\\', StringSplitOptions.None)[0];
                        }
                        catch { }

                        DateTime? creationTime = null;
                        try
                        {
                            creationTime = managementObject["CreationTime"] != null ? Hyper_DateTime_FromWmi(managementObject["CreationTime"]) : null;
                        }
                        catch { }

                        string version = "";
                        try
                        {
                            version = managementObject["Version"] != null ? managementObject["Version"].ToString().Trim() : string.Empty;
                        }
                        catch { }

                        string guestOperatingSystem = "";
                        try
                        {
                            guestOperatingSystem = managementObject["GuestOperatingSystem"] != null ? managementObject["GuestOperatingSystem"].ToString().Trim() : string.Empty;
                        }
                        catch { }

                        string subType = "";
                        try
                        {
                            // Same fourth-field rule as the CIM path: fewer than four
                            // colon-separated fields leaves Generation empty.
                            subType = managementObject["VirtualSystemSubType"] != null ? managementObject["VirtualSystemSubType"].ToString().Split(':', StringSplitOptions.None)[3] : string.Empty;
                        }
                        catch { }

                        string notes = "";
                        try
                        {
                            // Unlike the other two summary paths, Notes are kept as returned,
                            // including any line breaks.
                            notes = managementObject["Notes"]?.ToString() ?? "";
                        }
                        catch { }

                        ushort processorLoad = 0;
                        try
                        {
                            processorLoad = Convert.ToUInt16(managementObject["ProcessorLoad"].ToString());
                        }
                        catch { }

                        ushort[] processorLoadHistory = null;
                        try
                        {
                            processorLoadHistory = (ushort[])managementObject["ProcessorLoadHistory"];
                        }
                        catch { }

                        string heartbeat = "";
                        try
                        {
                            heartbeat = HyperV_Heartbeat(Convert.ToInt32(managementObject["Heartbeat"]?.ToString() ?? ""));
                        }
                        catch
                        {
                            heartbeat = managementObject["Heartbeat"]?.ToString() ?? "";
                        }

                        int availableMemoryBuffer = 0;
                        try
                        {
                            availableMemoryBuffer = Convert.ToInt32(managementObject["AvailableMemoryBuffer"]?.ToString() ?? "");
                        }
                        catch { }

                        bool spansNumaNodes = false;
                        try
                        {
                            spansNumaNodes = Convert.ToBoolean(managementObject["MemorySpansPhysicalNumaNodes"]?.ToString() ?? "");
                        }
                        catch { }

                        long memoryUsage = 0L;
                        try
                        {
                            memoryUsage = Convert.ToInt64(managementObject["MemoryUsage"]?.ToString() ?? "");
                        }
                        catch { }

                        long memoryAvailable = 0L;
                        // Same derivation as the CIM path: int.MaxValue or an unparsable value
                        // leaves 0, otherwise usage * (100 - percent) / 100.
                        try
                        {
                            long availablePercent = Convert.ToInt32(managementObject["MemoryAvailable"]?.ToString() ?? "");
                            if (availablePercent != int.MaxValue)
                                memoryAvailable = memoryUsage * (100L - availablePercent) / 100L;
                        }
                        catch { }

                        VM_SummaryInformation vmSummaryInfo = new VM_SummaryInformation();
                        vmSummaryInfo.InstanceID = vmId;
                        vmSummaryInfo.CreationTime = creationTime;
                        vmSummaryInfo.Version = version;
                        vmSummaryInfo.GuestOperatingSystem = guestOperatingSystem;
                        vmSummaryInfo.Generation = subType;
                        vmSummaryInfo.Notes = notes;
                        vmSummaryInfo.ProcessorLoad = processorLoad;
                        vmSummaryInfo.ProcessorLoadHistory = processorLoadHistory;
                        vmSummaryInfo.Heartbeat = heartbeat;
                        vmSummaryInfo.MemoryDemand = memoryAvailable;
                        vmSummaryInfo.AvailableMemoryBuffer = availableMemoryBuffer;
                        vmSummaryInfo.AssignedMemory = memoryUsage;
                        vmSummaryInfo.MemorySpansPhysicalNumaNodes = spansNumaNodes;
                        list.Add(vmSummaryInfo);
                    }

                    // As in the instance method, the collection and then the searcher are disposed
                    // explicitly with exceptions ignored, before the using statements dispose them
                    // again.
                    try
                    {
                        managementObjectCollection.Dispose();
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
        catch (Exception ex)
        {
            error = $"Failed to query virtual machine summaries: {ex}";
        }
        return list;
    }

    /// <summary>
    /// Maps 2 to "On", 6 to "Saved", 12 to "Pause" and 13 to "Started"; every other number,
    /// including 7 or negatives, becomes "Off". The split at 6 only decides which pair of codes is
    /// tested.
    /// </summary>
    private static string HyperV_Heartbeat(int heartbeat)
    {
        if (heartbeat > 6)
        {
            if (heartbeat == 12)
                return "Pause";
            if (heartbeat == 13)
                return "Started";
        }
        else
        {
            if (heartbeat == 2)
                return "On";
            if (heartbeat == 6)
                return "Saved";
        }
        return "Off";
    }

    /// <summary>
    /// Returns one VM_NetworkInformation per adapter configuration row that passes the filter,
    /// choosing its path by the same rule as the other dispatchers. There is no paging or record
    /// limit here.
    /// </summary>
    public static List<VM_NetworkInformation> Hyper_NetworkVM(HyperVData data, DraroTecRequest request, string vmFilter, string provider)
    {
        if ((provider == "Simple") || DraroTec.Version.IsOSServer)
            return Hyper_NetworkVM_Simple(data, request, vmFilter);

        return Hyper_NetworkVM_Fill(data, request, vmFilter);
    }

    /// <summary>
    /// Reads guest network configuration through System.Management and throws
    /// PlatformNotSupportedException off Windows. Unlike the summary methods it has no outer catch,
    /// so a failure in the query itself reaches the caller.
    /// </summary>
    public static List<VM_NetworkInformation> Hyper_NetworkVM_Simple(HyperVData data, DraroTecRequest request, string vmFilter)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            throw new PlatformNotSupportedException();

        List<VM_NetworkInformation> list = new List<VM_NetworkInformation>();
        string vmId = "";

        string namespaceName = (data.NamespaceVersion == HyperVData.NamespaceVersions.V2) ? HyperVNamespaceV2 : HyperVNamespaceV1;
        ManagementScope scope = ManagementObjectFactory.CreateScope(request, @"\\{0}\" + namespaceName);
        ObjectQuery query = new ObjectQuery(wmi_VM_Network_Query);
        using (ManagementObjectSearcher searcher = ManagementObjectSearcherCache.GetSearcher(request, namespaceName, scope, query))
        {
            using (ManagementObjectCollection managementObjectCollection = searcher.Get())
            {
                foreach (ManagementObject managementObjectResult in managementObjectCollection)
                {
                    try
                    {
                        // The id is taken from InstanceID by removing the "Microsoft:" prefix and
                        // cutting at the first backslash. The filter then needs an exact,
                        // case-sensitive match with that id.
                        string instanceId = managementObjectResult.Properties["InstanceID"].Value?.ToString() ?? "";
                        instanceId = instanceId.Replace("Microsoft:", "");
                        string[] split = instanceId.Split('\\', StringSplitOptions.None);
                        vmId = split[0];

                        if (!string.IsNullOrEmpty(vmFilter) && (vmId != vmFilter))
                        {
                            continue;
                        }
                    }
                    catch
                    {
                        // Any exception while reading the id skips the row instead of producing an
                        // entry with a stale or empty id.
                        continue;
                    }

                    // Each array property is joined with ", ", so an array of "a" and "b" becomes
                    // "a, b". A null array or a failed cast leaves the field empty.
                    string separator = ", ";
                    string dnsServers = "";
                    try
                    {
                        string[] dnsServerList = (string[])managementObjectResult.Properties["DNSServers"].Value;
                        if (dnsServerList != null)
                        {
                            dnsServers = string.Join(separator, dnsServerList);
                        }
                    }
                    catch { }

                    string ipAddresses = "";
                    try
                    {
                        string[] ipAddressList = (string[])managementObjectResult.Properties["IPAddresses"].Value;
                        if (ipAddressList != null)
                        {
                            ipAddresses = string.Join(separator, ipAddressList);
                        }
                    }
                    catch { }

                    string subnets = "";
                    try
                    {
                        string[] subnetList = (string[])managementObjectResult.Properties["Subnets"].Value;
                        if (subnetList != null)
                        {
                            subnets = string.Join(separator, subnetList);
                        }
                    }
                    catch { }

                    string defaultGateways = "";
                    try
                    {
                        string[] defaultGatewayList = (string[])managementObjectResult.Properties["DefaultGateways"].Value;
                        if (defaultGatewayList != null)
                        {
                            defaultGateways = string.Join(separator, defaultGatewayList);
                        }
                    }
                    catch { }

                    bool dhcpEnabled = false;
                    try
                    {
                        // A missing DHCPEnabled becomes "", which Convert.ToBoolean rejects, so
                        // the flag stays false.
                        string dhcpText = (managementObjectResult.Properties["DHCPEnabled"].Value)?.ToString() ?? "";
                        dhcpEnabled = Convert.ToBoolean(dhcpText);
                    }
                    catch { }

                    VM_NetworkInformation networkInformation = new VM_NetworkInformation();
                    networkInformation.DNSServers = dnsServers;
                    networkInformation.DHCPEnabled = dhcpEnabled;
                    networkInformation.IPAddresses = ipAddresses;
                    networkInformation.InstanceID = vmId;
                    networkInformation.Subnets = subnets;
                    networkInformation.DefaultGateways = defaultGateways;
                    list.Add(networkInformation);
                }

                try
                {
                    managementObjectCollection.Dispose();
                }
                catch { }
            }

            try
            {
                searcher.Dispose();
            }
            catch { }
        }
        return list;
    }

    /// <summary>
    /// CIM-session version of Hyper_NetworkVM_Simple with the same id parsing, filter and joining
    /// rules. Errors while opening the session or running the query are not caught here.
    /// </summary>
    public static List<VM_NetworkInformation> Hyper_NetworkVM_Fill(HyperVData data, DraroTecRequest request, string vmFilter)
    {
        var list = new List<VM_NetworkInformation>();
        string vmId = "";

        string query_namespace = CimManager.GetNamespacePath((data.NamespaceVersion == HyperVData.NamespaceVersions.V2) ? HyperVNamespaceV2 : HyperVNamespaceV1, request.ComputerName);
        CimSession cimSession = CimManager.CreateCimSession(request);
        IEnumerable<CimInstance> cIMInstances = CimManager.QueryInstanceSync(cimSession, query_namespace, wmi_VM_Network_Query);

        foreach (CimInstance result in cIMInstances)
        {
            try
            {
                var instanceId = result.CimInstanceProperties["InstanceID"].Value?.ToString() ?? "";
                instanceId = instanceId.Replace("Microsoft:", "");
                vmId = instanceId.Split('\\', StringSplitOptions.None)[0];

                if (!string.IsNullOrEmpty(vmFilter) && (vmId != vmFilter))
                {
                    continue;
                }
            }
            catch
            {
                continue;
            }

            var separator = ", ";
            var dnsServers = "";
            try
            {
                var dnsServerList = (string[])result.CimInstanceProperties["DNSServers"].Value;
                if (dnsServerList != null)
                {
                    dnsServers = string.Join(separator, dnsServerList);
                }
            }
            catch
            {
            }

            var ipAddresses = "";
            try
            {
                var ipAddressList = (string[])result.CimInstanceProperties["IPAddresses"].Value;
                if (ipAddressList != null)
                {
                    ipAddresses = string.Join(separator, ipAddressList);
                }
            }
            catch { }

            var subnets = "";
            try
            {
                var subnetList = (string[])result.CimInstanceProperties["Subnets"].Value;
                if (subnetList != null)
                {
                    subnets = string.Join(separator, subnetList);
                }
            }
            catch { }

            var defaultGateways = "";
            try
            {
                var defaultGatewayList = (string[])result.CimInstanceProperties["DefaultGateways"].Value;
                if (defaultGatewayList != null)
                {
                    defaultGateways = string.Join(separator, defaultGatewayList);
                }
            }
            catch { }

            var dhcpEnabled = false;
            try
            {
                var dhcpText = result.CimInstanceProperties["DHCPEnabled"].Value?.ToString() ?? "";
                dhcpEnabled = Convert.ToBoolean(dhcpText);
            }
            catch { }

            var networkInformation = new VM_NetworkInformation();
            networkInformation.DNSServers = dnsServers;
            networkInformation.DHCPEnabled = dhcpEnabled;
            networkInformation.IPAddresses = ipAddresses;
            networkInformation.InstanceID = vmId;
            networkInformation.Subnets = subnets;
            networkInformation.DefaultGateways = defaultGateways;
            list.Add(networkInformation);
        }
        return list;
    }

    /// <summary>
    /// Linear search returning the first entry whose InstanceID equals vmId by ordinal comparison,
    /// or null. With duplicate ids, only the first entry is ever updated.
    /// </summary>
    private static VM_SummaryInformation Hyper_FindVM(List<VM_SummaryInformation> list, string vmId)
    {
        foreach (VM_SummaryInformation data in list)
        {
            if (data.InstanceID == vmId)
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Fills memory fields in place on entries already in list; it adds no entries and returns
    /// nothing. The list should come from a summary call so that InstanceID, MemoryDemand and
    /// MemorySpansPhysicalNumaNodes are set.
    /// </summary>
    public static void Hyper_MemoryVM(string provider, HyperVData data, DraroTecRequest request, List<VM_SummaryInformation> list)
    {
        if ((provider == "Simple") || DraroTec.Version.IsOSServer)
        {
            Hyper_MemoryVM_Simple(data, request, list);
            return;
        }

        Hyper_MemoryVM_Fill(data, request, list);
    }

    /// <summary>
    /// Enriches summary entries from Msvm_MemorySettingData rows through System.Management. Rows
    /// whose id part is "Definition" and rows matching no entry in list are skipped. It throws
    /// PlatformNotSupportedException off Windows.
    /// </summary>
    public static void Hyper_MemoryVM_Simple(HyperVData data, DraroTecRequest request, List<VM_SummaryInformation> list)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            throw new PlatformNotSupportedException();

        VM_SummaryInformation vm = null;
        string namespaceName = (data.NamespaceVersion == HyperVData.NamespaceVersions.V2) ? HyperVNamespaceV2 : HyperVNamespaceV1;
        ManagementScope scope = ManagementObjectFactory.CreateScope(request, @"\\{0}\" + namespaceName);
        ObjectQuery query = new ObjectQuery("SELECT * FROM Msvm_MemorySettingData");
        using (ManagementObjectSearcher searcher = ManagementObjectSearcherCache.GetSearcher(request, namespaceName, scope, query))
        {
            using (ManagementObjectCollection managementObjectCollection = searcher.Get())
            {
                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    string vmId = "";
                    try
                    {
                        string instanceId = managementObject["InstanceID"]?.ToString() ?? "";
                        // Here the id is cut at the first backslash before the prefix is removed,
                        // the reverse of the summary methods; when the prefix sits at the start of
                        // the string, both orders yield the same id.
                        vmId = instanceId.Split('\\', StringSplitOptions.None)[0].Replace("Microsoft:", "");
                        if (vmId == "Definition")
                            continue;
                        // vm is declared outside the loop but is reassigned for every row that
                        // reaches this point, so later steps always act on the entry matched for
                        // the current row.
                        vm = Hyper_FindVM(list, vmId);
                        if (vm == null)
                            continue;
                    }
                    catch
                    {
                        continue;
                    }

                    long virtualQuantity = 0L;
                    try
                    {
                        // A missing VirtualQuantity becomes "", which throws in Convert.ToInt64,
                        // so StartupMemory on the entry is left unchanged rather than set to 0.
                        virtualQuantity = Convert.ToInt64(managementObject["VirtualQuantity"] != null ? managementObject["VirtualQuantity"].ToString().Trim() : string.Empty);
                        vm.StartupMemory = virtualQuantity;
                    }
                    catch { }

                    bool dynamicMemoryEnabled = false;
                    try
                    {
                        // If this value is missing, ToString on null throws, DynamicMemoryEnabled
                        // is not set, and the local flag stays false, so the status logic below
                        // takes the non-dynamic branch.
                        dynamicMemoryEnabled = Convert.ToBoolean(managementObject["DynamicMemoryEnabled"].ToString());
                        vm.DynamicMemoryEnabled = dynamicMemoryEnabled;
                    }
                    catch { }

                    long reservation = 0L;
                    try
                    {
                        reservation = Convert.ToInt64(managementObject["Reservation"] != null ? managementObject["Reservation"].ToString().Trim() : string.Empty);
                        vm.MinimumMemory = reservation;
                    }
                    catch { }

                    long limit = 0L;
                    try
                    {
                        limit = Convert.ToInt64(managementObject["Limit"] != null ? managementObject["Limit"].ToString().Trim() : string.Empty);
                        vm.MaximumMemory = limit;
                    }
                    catch { }

                    // Status rules: dynamic memory with swap files in use gives "Paging". Dynamic
                    // memory without swapping gives "Low" for a negative MemoryDemand, "Warning"
                    // above 80 and "OK" otherwise; for example, 3072 gives "Warning" and 0 gives
                    // "OK". Without dynamic memory, spanning NUMA nodes gives "Spanning", else an
                    // empty string. A MemoryDemand of int.MaxValue leaves an empty string.
                    try
                    {
                        string memoryStatus = "";
                        if (dynamicMemoryEnabled)
                        {
                            // A missing SwapFilesInUse becomes "", which makes Convert.ToBoolean
                            // throw, so the catch runs and MemoryStatus is left as it was.
                            bool swapFilesInUse = Convert.ToBoolean(managementObject["SwapFilesInUse"]?.ToString() ?? "");
                            if (swapFilesInUse)
                            {
                                memoryStatus = "Paging";
                            }
                            else if (vm != null)
                            {
                                long memoryDemand = vm.MemoryDemand;
                                if (memoryDemand != int.MaxValue)
                                    memoryStatus = memoryDemand >= 0L ? (memoryDemand > 80L ? "Warning" : "OK") : "Low";
                            }
                        }
                        else if (vm != null && vm.MemorySpansPhysicalNumaNodes)
                        {
                            memoryStatus = "Spanning";
                        }
                        vm.MemoryStatus = memoryStatus;
                    }
                    catch (Exception)
                    {
                    }
                }

                try
                {
                    managementObjectCollection.Dispose();
                }
                catch { }
            }

            try
            {
                searcher.Dispose();
            }
            catch { }
        }
    }

    /// <summary>
    /// CIM-session version of Hyper_MemoryVM_Simple with the same skipping, field mapping and
    /// status rules. Here every value is null-checked and trimmed before conversion, including
    /// DynamicMemoryEnabled and SwapFilesInUse.
    /// </summary>
    public static void Hyper_MemoryVM_Fill(HyperVData data, DraroTecRequest request, List<VM_SummaryInformation> list)
    {
        VM_SummaryInformation vm = null;
        string namespaceName = CimManager.GetNamespacePath((data.NamespaceVersion == HyperVData.NamespaceVersions.V2) ? HyperVNamespaceV2 : HyperVNamespaceV1, request.ComputerName);
        CimSession session = CimManager.CreateCimSession(request);
        IEnumerable<CimInstance> cims = CimManager.QueryInstanceSync(session, namespaceName, "SELECT * FROM Msvm_MemorySettingData");

        foreach (CimInstance cimInstance in cims)
        {
            string vmId = "";
            try
            {
                // A null InstanceID gives an empty id, which matches only an entry whose
                // InstanceID is also empty.
                string instanceId = cimInstance.CimInstanceProperties["InstanceID"].Value != null ? cimInstance.CimInstanceProperties["InstanceID"].Value.ToString().Trim() : string.Empty;
                vmId = instanceId.Split('\\', StringSplitOptions.None)[0].Replace("Microsoft:", "");
                if (vmId == "Definition")
                    continue;
                vm = Hyper_FindVM(list, vmId);
                if (vm == null)
                    continue;
            }
            catch
            {
                continue;
            }

            long virtualQuantity = 0L;
            try
            {
                virtualQuantity = Convert.ToInt64(cimInstance.CimInstanceProperties["VirtualQuantity"].Value != null ? cimInstance.CimInstanceProperties["VirtualQuantity"].Value.ToString().Trim() : string.Empty);
                vm.StartupMemory = virtualQuantity;
            }
            catch { }

            bool dynamicMemoryEnabled = false;
            try
            {
                dynamicMemoryEnabled = Convert.ToBoolean(cimInstance.CimInstanceProperties["DynamicMemoryEnabled"].Value != null ? cimInstance.CimInstanceProperties["DynamicMemoryEnabled"].Value.ToString().Trim() : string.Empty);
                vm.DynamicMemoryEnabled = dynamicMemoryEnabled;
            }
            catch { }

            long reservation = 0L;
            try
            {
                reservation = Convert.ToInt64(cimInstance.CimInstanceProperties["Reservation"].Value != null ? cimInstance.CimInstanceProperties["Reservation"].Value.ToString().Trim() : string.Empty);
                vm.MinimumMemory = reservation;
            }
            catch { }

            long limit = 0L;
            try
            {
                limit = Convert.ToInt64(cimInstance.CimInstanceProperties["Limit"].Value != null ? cimInstance.CimInstanceProperties["Limit"].Value.ToString().Trim() : string.Empty);
                vm.MaximumMemory = limit;
            }
            catch { }

            try
            {
                string memoryStatus = "";
                if (dynamicMemoryEnabled)
                {
                    // Missing SwapFilesInUse gives "", which throws in Convert.ToBoolean and
                    // leaves MemoryStatus unchanged, as in the System.Management path.
                    bool swapFilesInUse = Convert.ToBoolean(cimInstance.CimInstanceProperties["SwapFilesInUse"].Value != null ? cimInstance.CimInstanceProperties["SwapFilesInUse"].Value.ToString().Trim() : string.Empty);
                    if (swapFilesInUse)
                    {
                        memoryStatus = "Paging";
                    }
                    else if (vm != null)
                    {
                        long memoryDemand = vm.MemoryDemand;
                        if (memoryDemand != int.MaxValue)
                            memoryStatus = memoryDemand >= 0L ? (memoryDemand > 80L ? "Warning" : "OK") : "Low";
                    }
                }
                else if (vm != null && vm.MemorySpansPhysicalNumaNodes)
                {
                    memoryStatus = "Spanning";
                }
                vm.MemoryStatus = memoryStatus;
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Parses each item as an XML INSTANCE document and appends its Name and Data property values
    /// to names and values. Both lists grow together, so equal indices stay paired. A null items
    /// array adds nothing. An item that is null or not valid XML makes LoadXml throw, which leaves
    /// the method with only the pairs added so far.
    /// </summary>
    private static void Hyper_ParseKvpItems(string[] items, List<string> names, List<string> values)
    {
        string value = "";
        if (items != null)
        {
            int i = 0;
            while (i < items.Length)
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(items[i] ?? "");
                // The Data VALUE node must exist and have exactly one child node; otherwise the
                // value stays empty and the item is skipped.
                XmlNode dataNode = document.SelectSingleNode("/INSTANCE/PROPERTY[@NAME='Data']/VALUE");
                if (dataNode != null)
                {
                    value = "";
                    if (dataNode.ChildNodes.Count == 1)
                    {
                        value = dataNode.ChildNodes[0].Value;
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Name is looked up only after a non-empty Data value is found; a missing
                        // Name VALUE node makes InnerText throw on null, and an empty name skips
                        // the pair.
                        string name = document.SelectSingleNode("/INSTANCE/PROPERTY[@NAME='Name']/VALUE").InnerText;
                        if (!string.IsNullOrEmpty(name))
                        {
                            names.Add(name);
                            values.Add(value);
                        }
                    }
                }
                i++;
            }
        }
    }

    /// <summary>
    /// The only instance member in this part of the class; it returns an empty string.
    /// </summary>
    private string Hyper_EmptyString()
    {
        return "";
    }

    /// <summary>
    /// Maps EnabledState codes to text. Codes 9 and 32768 both give "Paused", and 10 and 32770 both
    /// give "Starting". Any unlisted code, such as 32772, comes back as its decimal text, "32772".
    /// </summary>
    private static string HyperV_Status(ushort state)
    {
        string status = string.Empty;
        switch (state)
        {
            case 0: status = "Unknown"; break;
            case 1: status = "Other"; break;
            case 2: status = "Running"; break;
            case 3: status = "Off"; break;
            case 4: status = "Shutting Down"; break;
            case 5: status = "Not Applicable"; break;
            case 6: status = "Enabled but Offline"; break;
            case 7: status = "In Test"; break;
            case 8: status = "Deferred"; break;
            case 9: status = "Paused"; break;
            case 10: status = "Starting"; break;
            case 32768: status = "Paused"; break;
            case 32769: status = "Saved"; break;
            case 32770: status = "Starting"; break;
            case 32771: status = "Snapshotting"; break;
            case 32773: status = "Saving"; break;
            case 32774: status = "Stopping"; break;
            case 32776: status = "Pausing"; break;
            case 32777: status = "Resuming"; break;
            default: status = state.ToString(); break;
        }
        return status;
    }

    /// <summary>
    /// Maps 5, 20 and 25 to text; any other HealthState value is returned as its number, for
    /// example "10".
    /// </summary>
    private static string HyperV_Health(ushort health)
    {
        string status = "";
        switch (health)
        {
            case 5: status = "OK"; break;
            case 20: status = "Major Failure"; break;
            case 25: status = "Critical Failure"; break;
            default: status = health.ToString(); break;
        }
        return status;
    }

    /// <summary>
    /// Builds text from at most the first two status codes. A null array throws at Length, and an
    /// empty array returns "". An unlisted first code leaves the text empty before any second part
    /// is appended.
    /// </summary>
    private static string HyperV_OperationalStatus(ushort[] statuses)
    {
        string status = string.Empty;
        if (statuses.Length == 0)
            return status;

        switch (statuses[0])
        {
            case 2: status = "OK"; break;
            case 3: status = "Degraded"; break;
            case 5: status = "Predictive Failure"; break;
            case 10: status = "Stopped"; break;
            case 11: status = "In Service"; break;
            case 15: status = "Dormant"; break;
        }

        // The second code is ignored when there is only one code or the first is 2. For example,
        // [2, 32768] gives "OK", [3, 32773] gives "Degraded, Exporting Virtual Machine", and [99,
        // 32768] gives ", Creating Snapshot".
        if (statuses.Length == 1 || statuses[0] == 2)
            return status;

        switch (statuses[1])
        {
            case 32768: status = status + ", Creating Snapshot"; break;
            case 32769: status = status + ", Applying Snapshot"; break;
            case 32770: status = status + ", Deleting Snapshot"; break;
            case 32771: status = status + ", Waiting to Start"; break;
            case 32772: status = status + ", Merging Disks"; break;
            case 32773: status = status + ", Exporting Virtual Machine"; break;
            case 32774: status = status + ", Migrating Virtual Machine"; break;
        }
        return status;
    }

    /// <summary>
    /// Accepts only a boxed DateTime; null or any other type gives DateTime.MinValue. ToLocalTime
    /// converts a UTC value, leaves a Local value unchanged, and treats an Unspecified value as
    /// UTC.
    /// </summary>
    private static DateTime Hyper_DateTime_FromCim(object value)
    {
        if (value == null)
            return DateTime.MinValue;

        DateTime? dateTime = value as DateTime?;
        if (!dateTime.HasValue)
            return DateTime.MinValue;

        DateTime result = dateTime.Value;
        return result.ToLocalTime();
    }

    /// <summary>
    /// Parses a 25-character DMTF timestamp of the form yyyymmddHHMMSS.mmmmmmsUUU. A field written
    /// in asterisks keeps its default: current year, month 1, day 1, zero time. The three
    /// characters after the dot give milliseconds, and the UTC offset characters are never read.
    /// </summary>
    private static DateTime Hyper_DateTime_FromWmi(object value)
    {
        DateTime now = DateTime.Now;
        int year = now.Year;
        int month = 1;
        int day = 1;
        int hour = 0;
        int minute = 0;
        int second = 0;
        int millisecond = 0;

        if (value == null)
            return DateTime.MinValue;

        string dmtfDate = value as string;
        if (string.Empty == dmtfDate || dmtfDate == null)
            return DateTime.MinValue;
        // Any length other than 25 gives DateTime.MinValue; a 25-character string with non-numeric
        // fields throws FormatException from Convert.ToInt32 instead.
        if (dmtfDate.Length != 25)
            return DateTime.MinValue;

        string part = dmtfDate.Substring(0, 4);
        if ("****" != part)
            year = Convert.ToInt32(part);
        part = dmtfDate.Substring(4, 2);
        if ("**" != part)
            month = Convert.ToInt32(part);
        part = dmtfDate.Substring(6, 2);
        if ("**" != part)
            day = Convert.ToInt32(part);
        part = dmtfDate.Substring(8, 2);
        if ("**" != part)
            hour = Convert.ToInt32(part);
        part = dmtfDate.Substring(10, 2);
        if ("**" != part)
            minute = Convert.ToInt32(part);
        part = dmtfDate.Substring(12, 2);
        if ("**" != part)
            second = Convert.ToInt32(part);
        // Only the first three of the six fractional digits are used, so ".123456" gives 123 ms.
        part = dmtfDate.Substring(15, 3);
        if ("***" != part)
            millisecond = Convert.ToInt32(part);

        // The DateTime constructor sets Kind to Unspecified, so ToLocalTime treats the parsed
        // fields as UTC. For example, "********083000.123456+000" gives 08:30:00.123 UTC on the
        // first of January of the current year, shifted to local time. An out-of-range field such
        // as month 13 throws ArgumentOutOfRangeException here.
        DateTime result = new DateTime(year, month, day, hour, minute, second, millisecond);
        return result.ToLocalTime();
    }

    /// <summary>
    /// Resolves the VM by name through ManagementHelper.GetVirtualMachine and follows the
    /// Msvm_SettingsDefineState association, with this object in the ManagedElement role and the
    /// related Msvm_VirtualSystemSettingData in the SettingData role. It returns the first related
    /// object, or null if there is none; a null result makes the Path read in Hyper_SummaryVM_Info
    /// throw into that method's catch, which sets error.
    /// </summary>
    private static ManagementObject Hyper_GetVirtualSystemSettingData(string vmName, ManagementScope scope)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            throw new PlatformNotSupportedException();

        ManagementObject virtualSystem = ManagementHelper.GetVirtualMachine(vmName, scope);
        ManagementObjectCollection settingDatas = virtualSystem.GetRelated("Msvm_VirtualSystemSettingData", "Msvm_SettingsDefineState", null, null, "SettingData", "ManagedElement", false, null);
        ManagementObject settingData = null;
        // The loop breaks after the first item, so when several setting objects are related,
        // whichever the collection enumerates first is returned.
        foreach (ManagementObject item in settingDatas)
        {
            settingData = item;
            break;
        }
        return settingData;
    }
}
