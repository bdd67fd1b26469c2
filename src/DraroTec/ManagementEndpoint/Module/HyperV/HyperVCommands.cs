/*
 * Reads Hyper-V virtual machine data from a host. It uses WMI when the host runs Windows or the
 * caller passes "v1", and a CIM session otherwise. Each public entry point picks one of these
 * backends, chooses the v1 or v2 virtualization namespace from data.Namespace, runs a WQL query or
 * a service method, and turns raw property codes and dates into text and DateTime values through
 * the private helpers at the end. The summary list is shared state: GetExtractedData finds entries
 * in it by name and fills configuration and heartbeat fields in place, so GetSummaryInformation
 * has to run first for memory buffer and replica values to count. Most property reads sit in their
 * own try block, so one bad value leaves a default instead of ending the whole pass.
 */
using System;
using System.Management;
using System.Runtime.Versioning;
using System.Collections.Generic;
using Microsoft.Management.Infrastructure;
using RoyalCommon.Server.DraroTec;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary>
    /// These attributes make the platform compatibility analyzer warn when the class is used from
    /// code built for those platforms; the WMI methods also check OperatingSystem.IsWindows at run
    /// time before touching System.Management.
    /// </summary>
    [UnsupportedOSPlatform("linux"), UnsupportedOSPlatform("android"), UnsupportedOSPlatform("ios"), UnsupportedOSPlatform("browser")]
    internal class HyperVCommands
    {
        /// <summary>
        /// Each call picks one of the two namespace paths from data.Namespace: V2 selects the v2
        /// path, and any other value falls back to the v1 path. The CIM methods append the
        /// request's host text directly to whichever path is picked.
        /// </summary>
        private static readonly string NamespaceV1 = @"root\virtualization";
        private static readonly string NamespaceV2 = @"root\virtualization\v2";
        /// <summary>
        /// Returns every Msvm_ComputerSystem row with all properties; the instance-list methods
        /// narrow rows by name after the query, not inside it.
        /// </summary>
        private static readonly string InstanceQuery = "SELECT * FROM Msvm_ComputerSystem";
        /// <summary>
        /// The summary methods add a WHERE Name clause to this base query only when an instance is
        /// given, so an empty or whitespace instance returns every CIM_ComputerSystem row.
        /// </summary>
        private static readonly string SummaryQuery = "SELECT * FROM CIM_ComputerSystem";
        /// <summary>
        /// One row comes back per guest network adapter configuration; the network methods filter
        /// these rows by the name cut from ElementName, after the query.
        /// </summary>
        private static readonly string NetworkQuery = "SELECT ElementName, Address, IPAddress, Subnet, DefaultGateway, EnabledState FROM Msvm_GuestNetworkAdapterConfiguration";

        /// <summary>
        /// Sends "v1", or any version on a Windows host, to WMI. As a result, "v1" on a non-Windows
        /// host reaches the WMI method and gets PlatformNotSupportedException, while any other
        /// version there goes to the CIM session. The two backends count differently: the CIM count
        /// includes skipped rows, and the WMI count does not.
        /// </summary>
        public static int GetInstanceList(HyperVData data, DraroTecRequest request, string filter, string version, int size)
        {
            if (version == "v1" || PlatformDetectionUtil.IsWindows)
                return GetInstanceListFromWMI(data, request, filter, size);
            return GetInstanceListFromPowershell(data, request, filter, size);
        }

        /// <summary>
        /// Pages through the CIM rows. The first request.GetIndex() rows are skipped without any
        /// filtering, and rows are then added until size entries exist (a size of 0 means no
        /// limit). The return value is skipped rows plus added rows, the position where the next
        /// page starts. For example, with index 2 and size 3 over ten matching rows, two rows are
        /// skipped, three are added and the method returns 5.
        /// </summary>
        public static int GetInstanceListFromPowershell(HyperVData data, DraroTecRequest request, string filter, int size)
        {
            string namespaceName = (data.Namespace == HyperVData.NamespaceVersions.V2 ? HyperVCommands.NamespaceV2 : HyperVCommands.NamespaceV1) + request.GetHost();
            CimSession cimSession = request.GetSession();
            // QueryInstances is enumerated lazily by the foreach below, so query errors can
            // surface during the loop and leave the method after some entries were already added
            // to data.Entries.
            IEnumerable<CimInstance> enumerable = cimSession.QueryInstances(namespaceName, "WQL", HyperVCommands.InstanceQuery);
            int added = 0;
            int position = 0;
            string elementName = string.Empty;
            foreach (CimInstance cimInstance in enumerable)
            {
                // While position is below the index, a row only advances the counter. Once position
                // reaches the index this branch is never taken again, because position only grows.
                if (request.GetIndex() != 0L && position < request.GetIndex())
                {
                    position++;
                }
                else
                {
                    // The limit is checked before the row is read, so the loop stops as soon as
                    // size entries have been added, without reading the next row.
                    if (size != 0 && added >= size)
                        break;
                    // The name is lowercased here and stored lowercased in the entry's
                    // ElementName; a null ElementName becomes an empty string.
                    elementName = cimInstance.CimInstanceProperties["ElementName"].Value == null ? string.Empty : cimInstance.CimInstanceProperties["ElementName"].Value.ToString().ToLower();
                    // Rows whose lowercased name equals the text of their ConfigurationID are left
                    // out and advance neither counter.
                    if (elementName != cimInstance.CimInstanceProperties["ConfigurationID"].Value.ToString())
                    {
                        // An empty or whitespace filter keeps every row. Otherwise the whole name
                        // must match, ignoring case under the current culture and without
                        // trimming, so a filter of "VM1" matches a row named "vm1" but " vm1" does
                        // not.
                        if (string.IsNullOrWhiteSpace(filter) || string.Equals(filter.ToLower(), elementName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            string instanceId = cimInstance.CimInstanceProperties["ConfigurationID"].Value.ToString();
                            // EnabledState is parsed twice: once into text through getEnabledState
                            // and once as the raw number kept in State. A missing or non-numeric
                            // EnabledState throws out of the method.
                            string enabledStateText = HyperVCommands.getEnabledState(ushort.Parse(cimInstance.CimInstanceProperties["EnabledState"].Value.ToString()));
                            ushort state = ushort.Parse(cimInstance.CimInstanceProperties["EnabledState"].Value.ToString());
                            // HealthState goes through getStatus, which names only the codes 5, 20
                            // and 25 and returns any other code as its decimal text.
                            string status = HyperVCommands.getStatus(ushort.Parse(cimInstance.CimInstanceProperties["HealthState"].Value.ToString()));
                            // OperationalStatus has to arrive as a ushort array; getHealthState
                            // reads only its first one or two codes.
                            string health = HyperVCommands.getHealthState((ushort[])cimInstance.CimInstanceProperties["OperationalStatus"].Value);
                            string processId;
                            // A missing or zero ProcessID leaves the text empty. Any other value
                            // is read as a count of 100-nanosecond ticks: 36,000,000,000 ticks is
                            // one hour and formats as "00h 01h 00min 00sek", with the first field
                            // holding whole days.
                            if (cimInstance.CimInstanceProperties["ProcessID"].Value != null && ulong.Parse(cimInstance.CimInstanceProperties["ProcessID"].Value.ToString()) != 0UL)
                            {
                                TimeSpan timeSpan = new TimeSpan((long)ulong.Parse(cimInstance.CimInstanceProperties["ProcessID"].Value.ToString()));
                                processId = timeSpan.ToString("dd'h 'hh'h 'mm'min 'ss'sek'");
                            }
                            else
                            {
                                processId = string.Empty;
                            }
                            DateTime? startTime;
                            // CIM delivers these properties as DateTime values, so ToLocalDate
                            // converts them to local time. A value of any other type becomes
                            // DateTime.MinValue rather than null.
                            if (cimInstance.CimInstanceProperties["InstallDate"].Value != null)
                            {
                                startTime = HyperVCommands.ToLocalDate(cimInstance.CimInstanceProperties["InstallDate"].Value);
                            }
                            else
                            {
                                startTime = null;
                            }
                            DateTime? changedTime;
                            if (cimInstance.CimInstanceProperties["CreationTime"].Value != null)
                            {
                                changedTime = HyperVCommands.ToLocalDate(cimInstance.CimInstanceProperties["CreationTime"].Value);
                            }
                            else
                            {
                                changedTime = null;
                            }
                            DateTime? updateTime;
                            if (cimInstance.CimInstanceProperties["StatusDescriptions"].Value != null)
                            {
                                updateTime = HyperVCommands.ToLocalDate(cimInstance.CimInstanceProperties["StatusDescriptions"].Value);
                            }
                            else
                            {
                                updateTime = null;
                            }
                            int? generation;
                            // A null or zero Generation gives null. Any other value is parsed
                            // again as int, which throws once the number exceeds int.MaxValue,
                            // even though ulong.Parse accepted it.
                            if (cimInstance.CimInstanceProperties["Generation"].Value == null || ulong.Parse(cimInstance.CimInstanceProperties["Generation"].Value.ToString()) == 0UL)
                            {
                                generation = null;
                            }
                            else
                            {
                                generation = int.Parse(cimInstance.CimInstanceProperties["Generation"].Value.ToString());
                            }
                            data.Entries.Add(new HyperVInstanceEntry
                            {
                                InstanceID = instanceId,
                                ConfigurationID = enabledStateText,
                                State = state,
                                Status = status,
                                HealthState = health,
                                ProcessID = processId,
                                StartTime = startTime,
                                ChangedTime = changedTime,
                                UpdateTime = updateTime,
                                Generation = generation,
                                ElementName = elementName
                            });
                            // After the skip phase both counters move together: added counts entries
                            // added by this call and position tracks the position in the overall row
                            // list.
                            added++;
                            position++;
                        }
                    }
                }
            }
            // This is the skipped count plus the added count, not the number of entries added by
            // this call.
            return position;
        }

        /// <summary>
        /// Runs the same instance query through a WMI scope and searcher taken from the request and
        /// adds matching rows to data.Entries. The returned number is the count of entries added by
        /// this call.
        /// </summary>
        public static int GetInstanceListFromWMI(HyperVData data, DraroTecRequest request, string filter, int size)
        {
            // Guards the WMI calls at run time. Reaching this point on another OS, for example
            // through the version "v1", throws before any query runs.
            if (!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }
            int added = 0;
            ManagementScope managementScope = request.GetScope(data.Namespace == HyperVData.NamespaceVersions.V2 ? HyperVCommands.NamespaceV2 : HyperVCommands.NamespaceV1);
            ObjectQuery objectQuery = new ObjectQuery(HyperVCommands.InstanceQuery);
            ManagementObjectSearcher managementObjectSearcher = request.GetSearcher(data.Namespace == HyperVData.NamespaceVersions.V2 ? HyperVCommands.NamespaceV2 : HyperVCommands.NamespaceV1, managementScope, objectQuery);
            try
            {
                ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
                try
                {
                    string elementName = string.Empty;
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        // The name is lowercased the same way as in the CIM path, and a null
                        // ElementName becomes empty before the comparison below.
                        elementName = managementObject.GetPropertyValue("ElementName") == null ? string.Empty : managementObject.GetPropertyValue("ElementName").ToString().ToLower();
                        if (elementName != managementObject.GetPropertyValue("ConfigurationID").ToString())
                        {
                            // Unlike the CIM path, both sides are trimmed and compared ordinally
                            // after the filter is lowercased, so a filter of " VM1 " matches a row
                            // named "vm1".
                            if (string.IsNullOrWhiteSpace(filter) || filter.ToLower().Trim() == elementName.Trim())
                            {
                                string instanceId = managementObject.GetPropertyValue("ConfigurationID").ToString();
                                string enabledStateText = HyperVCommands.getEnabledState(ushort.Parse(managementObject.GetPropertyValue("EnabledState").ToString()));
                                ushort state = ushort.Parse(managementObject.GetPropertyValue("EnabledState").ToString());
                                string status = HyperVCommands.getStatus(ushort.Parse(managementObject.GetPropertyValue("HealthState").ToString()));
                                string health = HyperVCommands.getHealthState((ushort[])managementObject.GetPropertyValue("OperationalStatus"));
                                string processId;
                                // Same tick conversion as the CIM path: zero or missing gives
                                // empty text, and any other value is formatted as days, hours,
                                // minutes and seconds.
                                if (managementObject.GetPropertyValue("ProcessID") != null && ulong.Parse(managementObject.GetPropertyValue("ProcessID").ToString()) != 0UL)
                                {
                                    TimeSpan timeSpan = new TimeSpan((long)ulong.Parse(managementObject.GetPropertyValue("ProcessID").ToString()));
                                    processId = timeSpan.ToString("dd'h 'hh'h 'mm'min 'ss'sek'");
                                }
                                else
                                {
                                    processId = string.Empty;
                                }
                                DateTime? startTime;
                                if (managementObject.GetPropertyValue("InstallDate") != null)
                                {
                                    // WMI delivers dates as DMTF strings, so ParseWmiDate is used
                                    // here instead of ToLocalDate. A string that is not exactly 25
                                    // characters long becomes DateTime.MinValue wrapped in a
                                    // non-null value.
                                    startTime = HyperVCommands.ParseWmiDate(managementObject.GetPropertyValue("InstallDate"));
                                }
                                else
                                {
                                    startTime = null;
                                }
                                DateTime? changedTime;
                                if (managementObject.GetPropertyValue("CreationTime") != null)
                                {
                                    changedTime = HyperVCommands.ParseWmiDate(managementObject.GetPropertyValue("CreationTime"));
                                }
                                else
                                {
                                    changedTime = null;
                                }
                                DateTime? updateTime;
                                if (managementObject.GetPropertyValue("StatusDescriptions") != null)
                                {
                                    updateTime = HyperVCommands.ParseWmiDate(managementObject.GetPropertyValue("StatusDescriptions"));
                                }
                                else
                                {
                                    updateTime = null;
                                }
                                int? generation;
                                // Same Generation rule as the CIM path, with the test inverted:
                                // null or zero gives null, anything else is parsed as int.
                                if (managementObject.GetPropertyValue("Generation") != null && ulong.Parse(managementObject.GetPropertyValue("Generation").ToString()) != 0UL)
                                {
                                    generation = int.Parse(managementObject.GetPropertyValue("Generation").ToString());
                                }
                                else
                                {
                                    generation = null;
                                }
                                data.Entries.Add(new HyperVInstanceEntry
                                {
                                    InstanceID = instanceId,
                                    ConfigurationID = enabledStateText,
                                    State = state,
                                    Status = status,
                                    HealthState = health,
                                    ProcessID = processId,
                                    StartTime = startTime,
                                    ChangedTime = changedTime,
                                    UpdateTime = updateTime,
                                    Generation = generation,
                                    ElementName = elementName
                                });
                                added++;
                            }
                        }
                    }
                    // The early Dispose is wrapped so that a failure here is swallowed. The
                    // finally below disposes the collection again on every path, including an
                    // exception raised during enumeration.
                    try
                    {
                        managementObjectCollection.Dispose();
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    if (managementObjectCollection != null)
                    {
                        managementObjectCollection.Dispose();
                    }
                }
                // The searcher follows the same pattern: a guarded early Dispose here, and the
                // outer finally disposes it again whether or not the query threw.
                if (managementObjectSearcher != null)
                {
                    try
                    {
                        managementObjectSearcher.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                if (managementObjectSearcher != null)
                {
                    managementObjectSearcher.Dispose();
                }
            }
            return added;
        }

        /// <summary>
        /// Uses the same backend choice as GetInstanceList. The out text is empty on success and
        /// holds the exception text on failure, and each variant decides what list it returns in
        /// that case.
        /// </summary>
        public static List<VM_SummaryInformation> GetSummaryInformation(string version, HyperVData data, DraroTecRequest request, string instance, out string text)
        {
            if (version == "v1" || PlatformDetectionUtil.IsWindows)
            {
                return GetSummaryInformationWMI(data, request, instance, out text);
            }

            return GetSummaryInformationPowershell(data, request, instance, out text);
        }

        /// <summary>
        /// Returns one summary per CIM_ComputerSystem row, limited to one Name when instance is
        /// given. A property that fails to read leaves its default. A failure of the session or the
        /// query ends the loop but keeps the entries already added, and the exception text goes
        /// into text.
        /// </summary>
        public static List<VM_SummaryInformation> GetSummaryInformationPowershell(HyperVData data, DraroTecRequest request, string instance, out string text)
        {
            text = "";
            string query = HyperVCommands.SummaryQuery;
            List<VM_SummaryInformation> list = new List<VM_SummaryInformation>();
            try
            {
                if (!string.IsNullOrWhiteSpace(instance))
                {
                    // Backslashes are doubled before quotes are escaped, so the backslash added
                    // for a quote is not doubled again: the instance ab'c becomes 'ab\'c'.
                    // Reversing the two Replace calls would turn it into ab\\'c, which ends the
                    // quoted string early.
                    query = query + " WHERE Name = '" + instance.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                }

                string namespaceName = (data.Namespace == HyperVData.NamespaceVersions.V2 ? HyperVCommands.NamespaceV2 : HyperVCommands.NamespaceV1) + request.GetHost();
                CimSession cimSession = request.GetSession();
                IEnumerable<CimInstance> enumerable = cimSession.QueryInstances(namespaceName, "WQL", query);

                foreach (CimInstance cimInstance in enumerable)
                {
                    CimKeyedCollection<CimProperty> properties = cimInstance.CimInstanceProperties;

                    string vmName = "";
                    try
                    {
                        // The name is lowercased, loses its single quotes and is cut at the first
                        // backslash, so an ElementName of "Lab\Vm1" gives "lab".
                        string rawName = properties["ElementName"].Value == null ? string.Empty : properties["ElementName"].Value.ToString().ToLower();
                        rawName = rawName.Replace("'", "");
                        vmName = rawName.Split('\\', StringSplitOptions.None)[0];
                    }
                    catch { }

                    DateTime? creationTime = null;
                    try
                    {
                        // A present InstallDate fills CreationTime; a null one leaves CreationTime
                        // null rather than DateTime.MinValue.
                        creationTime = properties["InstallDate"].Value != null ? new DateTime?(HyperVCommands.ToLocalDate(properties["InstallDate"].Value)) : null;
                    }
                    catch { }

                    string version = "";
                    try
                    {
                        version = properties["Version"].Value == null ? string.Empty : properties["Version"].Value.ToString().ToLower();
                    }
                    catch { }

                    string guestOperatingSystem = "";
                    try
                    {
                        guestOperatingSystem = properties["GuestOperatingSystem"].Value == null ? string.Empty : properties["GuestOperatingSystem"].Value.ToString().ToLower();
                    }
                    catch { }

                    string instanceId = "";
                    try
                    {
                        // The InstanceID text is split on ':' and the fourth part kept, so
                        // "a:b:c:d:e" gives "d". With fewer than three colons the index throws
                        // inside the try and the ID stays empty.
                        instanceId = properties["InstanceID"].Value == null ? string.Empty : properties["InstanceID"].Value.ToString().Split(':', StringSplitOptions.None)[3];
                    }
                    catch { }

                    string notes = "";
                    try
                    {
                        // Each CRLF pair becomes a single space so the notes stay on one line; a
                        // lone LF or CR is kept.
                        notes = (properties["Notes"].Value?.ToString() ?? "").Replace("\r\n", " ");
                    }
                    catch { }

                    ushort state = 0;
                    try
                    {
                        // A null EnabledState throws on ToString inside the try, so the state
                        // stays 0.
                        state = ushort.Parse(properties["EnabledState"].Value.ToString());
                    }
                    catch { }

                    ushort[] processorLoadHistory = null;
                    try
                    {
                        // The cast succeeds only for a ushort array or null; any other type leaves
                        // the history null.
                        processorLoadHistory = (ushort[])properties["ProcessorLoadHistory"].Value;
                    }
                    catch { }

                    string heartbeat = "";
                    try
                    {
                        // A numeric heartbeat is mapped through getHeartbeatStatus, so 2 gives
                        // "OK" and 7 gives "Unknown". When the value is not a number, the catch
                        // keeps its raw text instead; a null value gives int.Parse("") and ends as
                        // an empty string.
                        heartbeat = HyperVCommands.getHeartbeatStatus(int.Parse(properties["Heartbeat"].Value?.ToString() ?? ""));
                    }
                    catch
                    {
                        heartbeat = properties["Heartbeat"].Value?.ToString() ?? "";
                    }

                    int availableMemoryBuffer = 0;
                    try
                    {
                        // A null value, non-numeric text or a number outside the int range leaves
                        // the buffer at 0.
                        availableMemoryBuffer = int.Parse(properties["AvailableMemoryBuffer"].Value?.ToString() ?? "");
                    }
                    catch { }

                    bool isReplica = false;
                    try
                    {
                        // bool.Parse accepts only "True" or "False" in any case, with surrounding
                        // whitespace; any other text, including a number, leaves isReplica false.
                        isReplica = bool.Parse(properties["Replica"].Value?.ToString() ?? "");
                    }
                    catch { }

                    long memoryUsage = 0L;
                    try
                    {
                        // memoryUsage has to be read before the demand calculation below, which
                        // multiplies it.
                        memoryUsage = long.Parse(properties["MemoryUsage"].Value?.ToString() ?? "");
                    }
                    catch { }

                    long memoryDemand = 0L;
                    try
                    {
                        // Demand is memoryUsage scaled by 100 minus MemoryAvailable, divided by
                        // 100 with integer rounding down: usage 4096 with MemoryAvailable 25 gives
                        // 4096 * 75 / 100 = 3072. A MemoryAvailable of int.MaxValue, or one that
                        // does not parse, leaves demand at 0.
                        long memoryAvailable = int.Parse(properties["MemoryAvailable"].Value?.ToString() ?? "");
                        if (memoryAvailable != int.MaxValue)
                        {
                            memoryDemand = memoryUsage * (100L - memoryAvailable) / 100L;
                        }
                    }
                    catch { }

                    // MemoryAssigned receives the same memoryUsage that fed the demand
                    // calculation.
                    VM_SummaryInformation vm_summaryInfo = new VM_SummaryInformation
                    {
                        Name = vmName,
                        CreationTime = creationTime,
                        Version = version,
                        GuestOperatingSystem = guestOperatingSystem,
                        InstanceID = instanceId,
                        CustomNotes = notes,
                        State = state,
                        ProcessorLoadHistory = processorLoadHistory,
                        Heartbeat = heartbeat,
                        MemoryDemand = memoryDemand,
                        AvailableMemoryBuffer = availableMemoryBuffer,
                        MemoryAssigned = memoryUsage,
                        IsReplica = isReplica
                    };

                    list.Add(vm_summaryInfo);
                }
            }
            catch (Exception e)
            {
                // ToString of the exception includes its type, message and stack trace. The list
                // is still returned with any summaries added before the failure.
                text = $"Failed to retrieve VM information: {e}";
            }

            return list;
        }

        /// <summary>
        /// Calls GetSummaryInformation on Msvm_VirtualSystemManagementService for the one VM named
        /// by instance and folds the reply into a single summary whose Name is instance exactly as
        /// given, not lowercased. The Add comes last in the try, so any exception leaves the
        /// returned list empty and puts the exception text into text.
        /// </summary>
        public static List<VM_SummaryInformation> GetSummaryInformationWMI(HyperVData data, DraroTecRequest request, string instance, out string text)
        {
            if (!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            text = "";
            List<VM_SummaryInformation> list = new List<VM_SummaryInformation>();
            try
            {
                ManagementScope scope = request.GetScope(data.Namespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);

                ManagementObject managementService = WmiUtilities.GetServiceObject(scope, "Msvm_VirtualSystemManagementService");
                // GetVirtualSystemSettingData returns null when the VM has no related setting
                // data; the Path read below then throws into the outer catch.
                ManagementObject settingData = HyperVCommands.GetVirtualSystemSettingData(instance, scope);
                ManagementObject[] items = new ManagementObject[]
                {
                    settingData
                };
                ManagementBaseObject methodParams = managementService.GetMethodParameters("GetSummaryInformation");
                // The service method takes object paths rather than objects, so the path string of
                // each settings object is copied into the array.
                string[] settingDataPaths = new string[items.Length];
                for (int i = 0; i < settingDataPaths.Length; i++)
                {
                    settingDataPaths[i] = items[i].Path.Path;
                }

                // This is the list of requested fields:
                uint[] requestedInformation = new uint[200];
                // Slot j requests id j for 0 through 199. Slots 5, 6 and 7 keep the default 0, so
                // those three ids are never requested and id 0 appears four times in the array.
                for (int j = 0; j < 200; j++)
                {
                    if (j != 5 && j != 6 && j != 7)
                    {
                        requestedInformation[j] = (ushort)j;
                    }
                }

                // Append the arguments for the call to GetSummaryInformation method
                methodParams.SetPropertyValue("SettingData", settingDataPaths);
                // Both parameters have to be set on methodParams before InvokeMethod, because the
                // service reads them from that object.
                methodParams.SetPropertyValue("RequestedInformation", requestedInformation);

                // Invoke method
                ManagementBaseObject methodResult = managementService.InvokeMethod("GetSummaryInformation", methodParams, null);

                VM_SummaryInformation smi = new VM_SummaryInformation
                {
                    Name = instance
                };

                // Only a zero ReturnValue reads the results. Any other value writes a line to the
                // console and still adds a summary that holds only the name.
                if ((uint)methodResult.GetPropertyValue("ReturnValue") == 0u)
                {
                    ManagementBaseObject[] entries = (ManagementBaseObject[])methodResult.GetPropertyValue("SummaryInformation");

                    // Every entry writes into the same smi, so if more than one entry came back,
                    // later values would overwrite earlier ones. Only one VM is requested here.
                    foreach (ManagementBaseObject entry in entries)
                    {
                        foreach (PropertyData property in entry.Properties)
                        {
                            // Properties not named in a case are ignored. A parse failure in any
                            // case other than MemoryAvailable throws out to the outer catch, so
                            // the list comes back empty.
                            switch (property.Name)
                            {
                                case "AvailableMemoryBuffer":
                                    // A null value becomes long.Parse(""), which throws and
                                    // empties the result as described above.
                                    smi.AvailableMemoryBuffer = long.Parse(entry.GetPropertyValue("AvailableMemoryBuffer")?.ToString() ?? "");
                                    break;
                                case "CreationTime":
                                    // ParseWmiDate turns a missing or malformed date into
                                    // DateTime.MinValue, not null, so CreationTime is always set
                                    // when this property is present.
                                    smi.CreationTime = HyperVCommands.ParseWmiDate(entry.GetPropertyValue("CreationTime"));
                                    break;
                                case "GuestOperatingSystem":
                                    smi.GuestOperatingSystem = entry.GetPropertyValue("GuestOperatingSystem")?.ToString() ?? "";
                                    break;
                                case "Heartbeat":
                                    // Unlike the query-based methods, there is no raw-text
                                    // fallback here: a non-numeric heartbeat throws out of the
                                    // whole call.
                                    smi.Heartbeat = HyperVCommands.getHeartbeatStatus(int.Parse(entry.GetPropertyValue("Heartbeat")?.ToString() ?? ""));
                                    break;
                                case "MemoryAvailable":
                                    {
                                        // MemoryAvailable reads MemoryUsage from the same entry
                                        // itself, so the demand does not depend on which property
                                        // the loop meets first. It uses the same formula as the
                                        // query path and falls back to 0 when either value fails
                                        // to parse.
                                        long memoryDemand = 0L;
                                        try
                                        {
                                            long memoryUsage = long.Parse(entry.GetPropertyValue("MemoryUsage")?.ToString() ?? "");
                                            long memoryAvailable = long.Parse(entry.GetPropertyValue("MemoryAvailable")?.ToString() ?? "");
                                            if (memoryAvailable != int.MaxValue)
                                            {
                                                memoryDemand = memoryUsage * (100L - memoryAvailable) / 100L;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        smi.MemoryDemand = memoryDemand;
                                        break;
                                    }
                                case "Replica":
                                    smi.IsReplica = bool.Parse(entry.GetPropertyValue("Replica")?.ToString() ?? "");
                                    break;
                                case "MemoryUsage":
                                    smi.MemoryAssigned = long.Parse(entry.GetPropertyValue("MemoryUsage")?.ToString() ?? "");
                                    break;
                                case "Notes":
                                    smi.CustomNotes = (entry.GetPropertyValue("Notes")?.ToString() ?? "").Replace("\r\n", " ");
                                    break;
                                case "EnabledState":
                                    // State comes from EnabledState, as in the query-based methods.
                                    smi.State = ushort.Parse(entry.GetPropertyValue("EnabledState")?.ToString() ?? "");
                                    break;
                                case "ProcessorLoadHistory":
                                    // The cast takes the ushort array as delivered; any other type
                                    // throws into the outer catch.
                                    smi.ProcessorLoadHistory = (ushort[])entry.GetPropertyValue("ProcessorLoadHistory");
                                    break;
                                case "Version":
                                    smi.Version = entry.GetPropertyValue("Version")?.ToString() ?? "";
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    Console.WriteLine("No VMs found");
                }

                // The parameter and result objects are disposed only on the success path; an
                // exception jumps past these lines to the catch.
                methodParams.Dispose();
                methodResult.Dispose();
                list.Add(smi);
            }
            catch (Exception ex)
            {
                text = $"Failed to retrieve VM information: {ex}";
            }

            return list;
        }

        /// <summary>
        /// Maps rows the same way as the CIM summary method, but through a WMI searcher and with
        /// ParseWmiDate for dates. On failure, text holds the exception text and the list keeps the
        /// summaries added so far.
        /// </summary>
        public static List<VM_SummaryInformation> GetSummaryInformationWMIQuery(HyperVData data, DraroTecRequest request, string instance, out string text)
        {
            if (!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            text = "";
            string query = HyperVCommands.SummaryQuery;
            List<VM_SummaryInformation> list = new List<VM_SummaryInformation>();
            try
            {
                if (!string.IsNullOrWhiteSpace(instance))
                {
                    // Uses the same escaping order as the CIM summary query: backslashes are
                    // doubled first, then single quotes get a backslash.
                    query = query + " WHERE Name = '" + instance.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                }

                ManagementScope scope = request.GetScope(data.Namespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);
                ObjectQuery objectQuery = new ObjectQuery(query);
                ManagementObjectSearcher searcher = request.GetSearcher(data.Namespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, scope, objectQuery);
                try
                {
                    using (ManagementObjectCollection collection = searcher.Get())
                    {
                        foreach (ManagementObject obj in collection)
                        {
                            string vmName = "";
                            try
                            {
                                // The name is lowercased, loses its quotes and is cut at the first
                                // backslash, so these names match lowercased lookups in GetVMS.
                                string rawName = obj.GetPropertyValue("ElementName") == null ? string.Empty : obj.GetPropertyValue("ElementName").ToString().ToLower();
                                rawName = rawName.Replace("'", "");
                                vmName = rawName.Split('\\', StringSplitOptions.None)[0];
                            }
                            catch { }

                            DateTime? creationTime = null;
                            try
                            {
                                // InstallDate passes through ParseWmiDate. A string of the wrong
                                // length, or a value that is not a string, gives DateTime.MinValue
                                // inside a non-null DateTime?.
                                creationTime = obj.GetPropertyValue("InstallDate") != null ? new DateTime?(HyperVCommands.ParseWmiDate(obj.GetPropertyValue("InstallDate"))) : null;
                            }
                            catch { }

                            string version = "";
                            try
                            {
                                version = obj.GetPropertyValue("Version") == null ? string.Empty : obj.GetPropertyValue("Version").ToString().ToLower();
                            }
                            catch { }

                            string guestOperatingSystem = "";
                            try
                            {
                                guestOperatingSystem = obj.GetPropertyValue("GuestOperatingSystem") == null ? string.Empty : obj.GetPropertyValue("GuestOperatingSystem").ToString().ToLower();
                            }
                            catch { }

                            string instanceId = "";
                            try
                            {
                                // The fourth colon-separated part is kept. With fewer parts the
                                // index throws and the ID stays empty.
                                instanceId = obj.GetPropertyValue("InstanceID") == null ? string.Empty : obj.GetPropertyValue("InstanceID").ToString().Split(':', StringSplitOptions.None)[3];
                            }
                            catch { }

                            string notes = "";
                            try
                            {
                                // Unlike the other two summary methods, line breaks in the notes
                                // are kept here.
                                notes = obj.GetPropertyValue("Notes")?.ToString() ?? "";
                            }
                            catch { }

                            ushort state = 0;
                            try
                            {
                                state = ushort.Parse(obj.GetPropertyValue("EnabledState").ToString());
                            }
                            catch { }

                            ushort[] processorLoadHistory = null;
                            try
                            {
                                processorLoadHistory = (ushort[])obj.GetPropertyValue("ProcessorLoadHistory");
                            }
                            catch { }

                            string heartbeat = "";
                            try
                            {
                                // When the heartbeat is not a number, the catch keeps its raw
                                // text, as in the CIM summary method.
                                heartbeat = HyperVCommands.getHeartbeatStatus(int.Parse(obj.GetPropertyValue("Heartbeat")?.ToString() ?? ""));
                            }
                            catch
                            {
                                heartbeat = obj.GetPropertyValue("Heartbeat")?.ToString() ?? "";
                            }

                            int availableMemoryBuffer = 0;
                            try
                            {
                                availableMemoryBuffer = int.Parse(obj.GetPropertyValue("AvailableMemoryBuffer")?.ToString() ?? "");
                            }
                            catch { }

                            bool isReplica = false;
                            try
                            {
                                isReplica = bool.Parse(obj.GetPropertyValue("Replica")?.ToString() ?? "");
                            }
                            catch { }

                            long memoryUsage = 0L;
                            try
                            {
                                memoryUsage = long.Parse(obj.GetPropertyValue("MemoryUsage")?.ToString() ?? "");
                            }
                            catch { }

                            long memoryDemand = 0L;
                            try
                            {
                                // Same demand formula as above: usage times (100 minus
                                // MemoryAvailable) over 100. A MemoryAvailable of int.MaxValue
                                // leaves demand at 0.
                                long memoryAvailable = int.Parse(obj.GetPropertyValue("MemoryAvailable")?.ToString() ?? "");
                                if (memoryAvailable != int.MaxValue)
                                {
                                    memoryDemand = memoryUsage * (100L - memoryAvailable) / 100L;
                                }
                            }
                            catch { }

                            VM_SummaryInformation vm_summaryInfo = new VM_SummaryInformation
                            {
                                Name = vmName,
                                CreationTime = creationTime,
                                Version = version,
                                GuestOperatingSystem = guestOperatingSystem,
                                InstanceID = instanceId,
                                CustomNotes = notes,
                                State = state,
                                ProcessorLoadHistory = processorLoadHistory,
                                Heartbeat = heartbeat,
                                MemoryDemand = memoryDemand,
                                AvailableMemoryBuffer = availableMemoryBuffer,
                                MemoryAssigned = memoryUsage,
                                IsReplica = isReplica
                            };
                            list.Add(vm_summaryInfo);
                        }

                        // The early Dispose is guarded so a failure here does not skip the
                        // searcher cleanup; the using block disposes the collection again when it
                        // ends.
                        try
                        {
                            collection.Dispose();
                        }
                        catch { }
                    }

                    if (searcher != null)
                    {
                        try
                        {
                            searcher.Dispose();
                        }
                        catch { }
                    }
                }
                finally
                {
                    // The searcher is disposed here on every path, including when the query or the
                    // mapping threw.
                    if (searcher != null)
                    {
                        searcher.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are turned into text here and not rethrown, so callers have to check
                // text to notice a failure.
                text = $"Failed to retrieve VM information: {e}";
            }

            return list;
        }

        /// <summary>
        /// Maps a heartbeat code to text. Only 2, 6, 12 and 13 have names; every other value,
        /// including negatives, gives "Unknown".
        /// </summary>
        private static string getHeartbeatStatus(int code)
        {
            switch (code)
            {
                case 2:
                    return "OK";
                case 6:
                    return "Error";
                case 12:
                    return "No Contact";
                case 13:
                    return "Lost Communication";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Uses the same backend choice as the other dispatchers. An empty instance_name returns
        /// every adapter; otherwise only rows whose cut name equals instance_name exactly are kept.
        /// </summary>
        public static List<VM_NetworkInformation> GetVMNetworkInformation(HyperVData data, DraroTecRequest request, string instance_name, string version)
        {
            if (version == "v1" || PlatformDetectionUtil.IsWindows)
                return GetVMNetworkInformationWMI(data, request, instance_name);
            else
                return GetVMNetworkInterfaces(data, request, instance_name);
        }

        /// <summary>
        /// Builds one VM_NetworkInformation per adapter configuration row from WMI and skips rows
        /// whose name cannot be read. Exceptions from the searcher itself leave the method after
        /// the finally disposes the searcher.
        /// </summary>
        public static List<VM_NetworkInformation> GetVMNetworkInformationWMI(HyperVData data, DraroTecRequest request, string instance_name)
        {
            if (!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            List<VM_NetworkInformation> nwd = new List<VM_NetworkInformation>();
            string vmName = "";
            ManagementScope scope = request.GetScope(data.Namespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);
            ObjectQuery query = new ObjectQuery(NetworkQuery);
            ManagementObjectSearcher searcher = request.GetSearcher(data.Namespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, scope, query);

            try
            {
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (ManagementObject obj in collection)
                    {
                        try
                        {
                            // The name loses its quotes and is cut at the first backslash, but it
                            // is not lowercased. The filter therefore compares ordinally and with
                            // case, so an instance_name of "vm1" does not match "VM1".
                            vmName = (obj.GetPropertyValue("ElementName")?.ToString() ?? "").Replace("'", "");
                            vmName = vmName.Split('\\')[0];

                            if (!string.IsNullOrWhiteSpace(instance_name) && vmName != instance_name)
                            {
                                continue;
                            }
                        }
                        catch
                        {
                            // A row whose ElementName throws on reading is dropped entirely
                            // instead of being added with an empty name.
                            continue;
                        }

                        // Multi-valued properties are joined with one space, so the array {"a",
                        // "b"} becomes "a b", and a null array leaves an empty string.
                        char chr = ' ';
                        string nwAddress = "";
                        try
                        {
                            string[] addr = (string[])obj.GetPropertyValue("Address");

                            if (addr != null)
                                nwAddress = String.Join(chr, addr);
                        }
                        catch { }

                        string nwIpaddress = "";
                        try
                        {
                            string[] ipaddr = (string[])obj.GetPropertyValue("IPAddress");

                            if (ipaddr != null)
                                nwIpaddress = String.Join(chr, ipaddr);
                        }
                        catch { }

                        string nwSubnet = "";
                        try
                        {
                            string[] subnet = (string[])obj.GetPropertyValue("Subnet");

                            if (subnet != null)
                                nwSubnet = String.Join(chr, subnet);
                        }
                        catch { }

                        string nwDefaultGateway = "";
                        try
                        {
                            string[] defaultGateway = (string[])obj.GetPropertyValue("DefaultGateway");

                            if (defaultGateway != null)
                                nwDefaultGateway = String.Join(chr, defaultGateway);
                        }
                        catch { }

                        bool nwEnabled = false;
                        try
                        {
                            // nwEnabled becomes true only when the EnabledState code is 2
                            // (Enabled); a missing or any other value leaves it false.
                            String enabled = obj.GetPropertyValue("EnabledState")?.ToString() ?? "";
                            nwEnabled = ushort.Parse(enabled) == 2;
                        }
                        catch { }

                        VM_NetworkInformation vm_nwinfo = new VM_NetworkInformation();
                        vm_nwinfo.Address = nwAddress;
                        vm_nwinfo.Enabled = nwEnabled;
                        vm_nwinfo.IPAddress = nwIpaddress;
                        vm_nwinfo.Name = vmName;
                        vm_nwinfo.DefaultGateway = nwDefaultGateway;
                        vm_nwinfo.SubnetMask = nwSubnet;

                        nwd.Add(vm_nwinfo);
                    }

                    try
                    {
                        collection.Dispose();
                    }
                    catch { }
                }

                if (searcher != null)
                {
                    try
                    {
                        searcher.Dispose();
                    }
                    catch { }
                }

                // The return sits inside the try, so the finally below still disposes the searcher
                // after the list is handed back.
                return nwd;
            }
            finally
            {
                if (searcher != null)
                {
                    searcher.Dispose();
                }
            }
        }

        /// <summary>
        /// This is the CIM counterpart of the WMI network method. There is no platform check and no
        /// catch around the session or query, so errors there reach the caller.
        /// </summary>
        public static List<VM_NetworkInformation> GetVMNetworkInterfaces(HyperVData data, DraroTecRequest request, string instance_name)
        {
            List<VM_NetworkInformation> nwd = new List<VM_NetworkInformation>();
            string vmName = "";

            string namespaceName = (data.Namespace == HyperVData.NamespaceVersions.V2 ? HyperVCommands.NamespaceV2 : HyperVCommands.NamespaceV1) + request.GetHost();
            CimSession cimSession = request.GetSession();

            // The same projection query runs through the session, and rows stream lazily while the
            // foreach walks them.
            IEnumerable<CimInstance> enumerable = cimSession.QueryInstances(namespaceName, "WQL", NetworkQuery);

            foreach (CimInstance obj in enumerable)
            {
                try
                {
                    vmName = (obj.CimInstanceProperties["ElementName"].Value?.ToString() ?? "").Replace("'", "");
                    vmName = vmName.Split('\\')[0];

                    // As in the WMI path, the name is not lowercased, so the filter is an exact,
                    // case-sensitive match.
                    if (!string.IsNullOrWhiteSpace(instance_name) && vmName != instance_name)
                    {
                        continue;
                    }
                }
                catch
                {
                    continue;
                }

                const string CHR = " ";
                string nwAddress = "";
                try
                {
                    string[] addr = (string[])obj.CimInstanceProperties["Address"].Value;

                    if (addr != null)
                    {
                        nwAddress = String.Join(CHR, addr);
                    }
                }
                catch { }

                string nwIpaddress = "";
                try
                {
                    string[] ipaddr = (string[])obj.CimInstanceProperties["IPAddress"].Value;

                    if (ipaddr != null)
                    {
                        nwIpaddress = String.Join(CHR, ipaddr);
                    }
                }
                catch { }

                string nwSubnet = "";
                try
                {
                    string[] subnet = (string[])obj.CimInstanceProperties["Subnet"].Value;

                    if (subnet != null)
                    {
                        nwSubnet = String.Join(CHR, subnet);
                    }
                }
                catch { }

                string nwDefaultGateway = "";
                try
                {
                    string[] defaultGateway = (string[])obj.CimInstanceProperties["DefaultGateway"].Value;

                    if (defaultGateway != null)
                    {
                        nwDefaultGateway = String.Join(CHR, defaultGateway);
                    }
                }
                catch { }

                bool nwEnabled = false;
                try
                {
                    // nwEnabled becomes true only when the EnabledState code is 2 (Enabled); any
                    // other value leaves it false.
                    string enabled = obj.CimInstanceProperties["EnabledState"].Value?.ToString() ?? "";
                    nwEnabled = ushort.Parse(enabled) == 2;
                }
                catch { }

                VM_NetworkInformation vm_nwinfo = new VM_NetworkInformation();
                vm_nwinfo.Address = nwAddress;
                vm_nwinfo.Enabled = nwEnabled;
                vm_nwinfo.IPAddress = nwIpaddress;
                vm_nwinfo.Name = vmName;
                vm_nwinfo.DefaultGateway = nwDefaultGateway;
                vm_nwinfo.SubnetMask = nwSubnet;

                nwd.Add(vm_nwinfo);
            }

            return nwd;
        }

        /// <summary>
        /// Does a linear search by exact, case-sensitive Name and returns the first match, or null
        /// when none matches. The query-based summary methods store lowercased names, so only
        /// lowercased names find those entries.
        /// </summary>
        private static VM_SummaryInformation GetVMS(List<VM_SummaryInformation> VMs, string vmName)
        {
            foreach (VM_SummaryInformation summaryInformation in VMs)
            {
                if (string.Equals(summaryInformation.Name, vmName))
                {
                    return summaryInformation;
                }
            }
            return null;
        }

        /// <summary>
        /// Fills configuration and heartbeat fields into the given summaries in place and returns
        /// nothing. It uses the same backend choice as the other dispatchers.
        /// </summary>
        public static void GetExtractedData(string version, HyperVData data, DraroTecRequest request, List<VM_SummaryInformation> VMs)
        {
            if (version == "v1" || PlatformDetectionUtil.IsWindows)
            {
                GetExtractedDataWMI(data, request, VMs);
                return;
            }

            GetExtractedDataPowershell(data, request, VMs);
        }

        /// <summary>
        /// Walks every Msvm_VirtualSystemSettingData row whose ConfigurationDataRoot contains
        /// "setup:", finds the matching summary by name and copies over every value that parses.
        /// Rows with no matching summary are skipped, so VMs missing from the list gain nothing.
        /// </summary>
        public static void GetExtractedDataWMI(HyperVData data, DraroTecRequest request, List<VM_SummaryInformation> VMs)
        {
            if (!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            VM_SummaryInformation sumInformation = null;
            ManagementScope scope = request.GetScope(data.Namespace == HyperVData.NamespaceVersions.V2 ? HyperVCommands.NamespaceV2 : HyperVCommands.NamespaceV1);

            ObjectQuery query = new ObjectQuery("SELECT * FROM Msvm_VirtualSystemSettingData WHERE ConfigurationDataRoot LIKE '%setup:%'");
            ManagementObjectSearcher searcher = request.GetSearcher(data.Namespace == HyperVData.NamespaceVersions.V2 ? HyperVCommands.NamespaceV2 : HyperVCommands.NamespaceV1, scope, query);

            try
            {
                using (ManagementObjectCollection vmCollection = searcher.Get())
                {
                    foreach (ManagementObject vm in vmCollection)
                    {
                        string vmName = "";

                        try
                        {
                            string vmRawName = vm.GetPropertyValue("ConfigurationDataRoot")?.ToString() ?? "";
                            // The name is the text before the first backslash with quotes removed.
                            // It is not lowercased in this WMI path, so it finds only summaries
                            // whose Name has the same case.
                            vmName = vmRawName.Split('\\')[0].Replace("'", "");

                            if (vmName == "")
                            {
                                continue;
                            }

                            // sumInformation is reassigned on every row before use, so values
                            // never carry over from the previous row.
                            sumInformation = GetVMS(VMs, vmName);

                            if (sumInformation == null)
                            {
                                continue;
                            }
                        }
                        catch
                        {
                            continue;
                        }

                        // TimeOfLastConfigurationChange
                        long timeOfLastConfigurationChange = 0L;
                        try
                        {
                            // A null property becomes long.Parse(""), which throws and is caught,
                            // so the summary field keeps its earlier value rather than being set
                            // to 0.
                            timeOfLastConfigurationChange = long.Parse(vm.GetPropertyValue("TimeOfLastConfigurationChange") == null ? string.Empty : vm.GetPropertyValue("TimeOfLastConfigurationChange").ToString().ToLower());
                            sumInformation.TimeOfLastConfigurationChange = timeOfLastConfigurationChange;
                        }
                        catch { }

                        // AutomaticCriticalErrorAction
                        bool autoErrAction = false;
                        try
                        {
                            // autoErrAction stays false when the value is missing or not a
                            // Boolean, which sends the status logic below to the replica branch.
                            autoErrAction = bool.Parse(vm.GetPropertyValue("AutomaticCriticalErrorAction").ToString());
                            sumInformation.AutomaticCriticalErrorAction = autoErrAction;
                        }
                        catch { }

                        // HeartbeatFailureCount
                        long hbfCount = 0L;
                        try
                        {
                            hbfCount = long.Parse(vm.GetPropertyValue("HeartbeatFailureCount") == null ? string.Empty : vm.GetPropertyValue("HeartbeatFailureCount").ToString().ToLower());
                            sumInformation.HearbeatFailureCount = hbfCount;
                        }
                        catch { }

                        // HeartbeatFailureMax
                        long hbfMax = 0L;
                        try
                        {
                            hbfMax = long.Parse(vm.GetPropertyValue("HeartbeatFailureMax") == null ? string.Empty : vm.GetPropertyValue("HeartbeatFailureMax").ToString().ToLower());
                            sumInformation.HeartbeatFailureMax = hbfMax;
                        }
                        catch { }

                        try
                        {
                            string heartbeatStatus = "";

                            // With autoErrAction, a paused VM gets "Paused due to error".
                            // Otherwise the buffer decides: negative gives "Unknown", above 80
                            // gives "High", 0 to 80 gives "Normal" and int.MaxValue gives "". For
                            // example, 95 gives "High" and 80 gives "Normal". Without
                            // autoErrAction, replicas get "Not Running" and all others "". An
                            // unparsable CriticalErrorPaused throws and leaves the earlier status.
                            if (autoErrAction)
                            {
                                bool pausedOnError = bool.Parse(vm.GetPropertyValue("CriticalErrorPaused")?.ToString() ?? "");
                                if (pausedOnError)
                                {
                                    heartbeatStatus = "Paused due to error";
                                }
                                else if (sumInformation != null)
                                {
                                    // The buffer comes from the summary, so GetSummaryInformation
                                    // must have filled it first; the default of 0 yields "Normal".
                                    long memoryBuffer = sumInformation.AvailableMemoryBuffer;
                                    if (memoryBuffer != int.MaxValue)
                                    {
                                        heartbeatStatus = memoryBuffer >= 0L ? (memoryBuffer > 80L ? "High" : "Normal") : "Unknown";
                                    }
                                }
                            }
                            else if (sumInformation != null && sumInformation.IsReplica)
                            {
                                heartbeatStatus = "Not Running";
                            }

                            sumInformation.HeartbeatStatus = heartbeatStatus;
                        }
                        catch (Exception) { }
                    }

                    try
                    {
                        vmCollection.Dispose();
                    }
                    catch { }
                }

                if (searcher != null)
                {
                    try
                    {
                        searcher.Dispose();
                    }
                    catch { }
                }
            }
            finally
            {
                if (searcher != null)
                {
                    searcher.Dispose();
                }
            }
        }

        /// <summary>
        /// This is the CIM counterpart of GetExtractedDataWMI. Its query runs without a catch, so
        /// session errors reach the caller, while errors on single rows or properties are swallowed
        /// as in the WMI version.
        /// </summary>
        public static void GetExtractedDataPowershell(HyperVData data, DraroTecRequest request, List<VM_SummaryInformation> VMs)
        {
            VM_SummaryInformation sumInformation = null;

            string namespaceName = (data.Namespace == HyperVData.NamespaceVersions.V2 ? HyperVCommands.NamespaceV2 : HyperVCommands.NamespaceV1) + request.GetHost();
            CimSession cimSession = request.GetSession();
            IEnumerable<CimInstance> vmCollection = cimSession.QueryInstances(namespaceName, "WQL", "SELECT * FROM Msvm_VirtualSystemSettingData WHERE ConfigurationDataRoot LIKE '%setup:%'");

            foreach (CimInstance vm in vmCollection)
            {
                string vmName = "";

                try
                {
                    // Lowercasing here lets names match the lowercased Name values that the
                    // query-based summary methods store.
                    string vmRawName = vm.CimInstanceProperties["ConfigurationDataRoot"].Value == null ? string.Empty : vm.CimInstanceProperties["ConfigurationDataRoot"].Value.ToString().ToLower();
                    vmName = vmRawName.Split('\\')[0].Replace("'", "");

                    if (vmName == "")
                    {
                        continue;
                    }

                    sumInformation = GetVMS(VMs, vmName);

                    if (sumInformation == null)
                    {
                        continue;
                    }
                }
                catch
                {
                    continue;
                }

                // TimeOfLastConfigurationChange
                long timeOfLastConfigurationChange = 0L;
                try
                {
                    timeOfLastConfigurationChange = long.Parse(vm.CimInstanceProperties["TimeOfLastConfigurationChange"].Value == null ? string.Empty : vm.CimInstanceProperties["TimeOfLastConfigurationChange"].Value.ToString().ToLower());
                    sumInformation.TimeOfLastConfigurationChange = timeOfLastConfigurationChange;
                }
                catch { }

                // AutomaticCriticalErrorAction
                bool autoErrAction = false;
                try
                {
                    // The value is lowercased before bool.Parse, which ignores case anyway. A null
                    // value becomes bool.Parse(""), which throws and leaves autoErrAction false.
                    autoErrAction = bool.Parse(vm.CimInstanceProperties["AutomaticCriticalErrorAction"].Value == null ? string.Empty : vm.CimInstanceProperties["AutomaticCriticalErrorAction"].Value.ToString().ToLower());
                    sumInformation.AutomaticCriticalErrorAction = autoErrAction;
                }
                catch { }

                // HeartbeatFailureCount
                long hbfCount = 0L;
                try
                {
                    hbfCount = long.Parse(vm.CimInstanceProperties["HeartbeatFailureCount"].Value == null ? string.Empty : vm.CimInstanceProperties["HeartbeatFailureCount"].Value.ToString().ToLower());
                    sumInformation.HearbeatFailureCount = hbfCount;
                }
                catch { }

                // HeartbeatFailureMax
                long hbfMax = 0L;
                try
                {
                    hbfMax = long.Parse(vm.CimInstanceProperties["HeartbeatFailureMax"].Value == null ? string.Empty : vm.CimInstanceProperties["HeartbeatFailureMax"].Value.ToString().ToLower());
                    sumInformation.HeartbeatFailureMax = hbfMax;
                }
                catch { }

                try
                {
                    string heartbeatStatus = "";

                    if (autoErrAction)
                    {
                        bool pausedOnError = bool.Parse(vm.CimInstanceProperties["CriticalErrorPaused"].Value == null ? string.Empty : vm.CimInstanceProperties["CriticalErrorPaused"].Value.ToString().ToLower());
                        if (pausedOnError)
                        {
                            heartbeatStatus = "Paused due to error";
                        }
                        else if (sumInformation != null)
                        {
                            long memoryBuffer = sumInformation.AvailableMemoryBuffer;
                            if (memoryBuffer != int.MaxValue)
                            {
                                // Same buffer thresholds as the WMI path: negative gives
                                // "Unknown", above 80 gives "High", 0 to 80 gives "Normal", and
                                // int.MaxValue leaves the status empty.
                                heartbeatStatus = memoryBuffer >= 0L ? (memoryBuffer > 80L ? "High" : "Normal") : "Unknown";
                            }
                        }
                    }
                    else if (sumInformation != null && sumInformation.IsReplica)
                    {
                        heartbeatStatus = "Not Running";
                    }

                    sumInformation.HeartbeatStatus = heartbeatStatus;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Turns an EnabledState code into text. Several codes share a label: 9 and 32768 both give
        /// "Stopping", 10 and 32770 "Stopped", and 8 and 32776 "Starting".
        /// </summary>
        private static string getEnabledState(ushort state)
        {
            string text = string.Empty;
            switch (state)
            {
                case 0:
                    text = "Unknown";
                    break;
                case 1:
                    text = "Virtual System is OK";
                    break;
                case 2:
                    text = "Not Applicable";
                    break;
                case 3:
                    text = "Degraded";
                    break;
                case 4:
                    text = "Under Maintenance";
                    break;
                case 5:
                    text = "Pred Fail";
                    break;
                case 6:
                    text = "Error";
                    break;
                case 7:
                    text = "Non-Recoverable Error";
                    break;
                case 8:
                    text = "Starting";
                    break;
                case 9:
                    text = "Stopping";
                    break;
                case 10:
                    text = "Stopped";
                    break;
                case 32768:
                    text = "Stopping";
                    break;
                case 32769:
                    text = "Taking Snapshot";
                    break;
                case 32770:
                    text = "Stopped";
                    break;
                case 32771:
                    text = "Suspended";
                    break;
                case 32773:
                    text = "Suspending";
                    break;
                case 32774:
                    text = "Resuming";
                    break;
                case 32776:
                    text = "Starting";
                    break;
                case 32777:
                    text = "Ok";
                    break;
                default:
                    // Any code not listed, such as 11 or 32772, comes back as its decimal text,
                    // for example "11".
                    text = state.ToString(); 
                    break;
            }
            return text;
        }

        /// <summary>
        /// Only the codes 5, 20 and 25 have names; any other code comes back as its decimal text,
        /// so 50 gives "50".
        /// </summary>
        private static string getStatus(ushort code)
        {
            string text = "";
            switch (code)
            {
                case 5:
                    text = "Non-Recoverable Error";
                    break;
                case 20:
                    text = "In Service";
                    break;
                case 25:
                    text = "Creating";
                    break;
                default:
                    text = code.ToString();
                    break;
            }
            return text;
        }

        /// <summary>
        /// Builds health text from the first one or two codes. The first code picks a base label,
        /// and an unlisted first code gives an empty base. When there are two or more codes and the
        /// first is not 2, the second may add a suffix: {3, 32770} gives "Minor Failure--No
        /// Heartbeat", {2, 32768} gives "Healthy" and {4, 32769} gives "--Lost Communication".
        /// Codes after the second are ignored.
        /// </summary>
        private static string getHealthState(ushort[] statusCodes)
        {
            string text = string.Empty;
            // An empty array returns empty text before statusCodes[0] is read, which would
            // otherwise throw.
            if (statusCodes.Length == 0)
            {
                return text;
            }
            switch (statusCodes[0])
            {
                case 2:
                    text = "Healthy";
                    break;
                case 3:
                    text = "Minor Failure";
                    break;
                case 5:
                    text = "Major Failure";
                    break;
                case 10:
                    text = "Warning";
                    break;
                case 11:
                    text = "Minor Warning";
                    break;
                case 15:
                    text = "Critical";
                    break;
            }
            // A single code, or a first code of 2, ends here, so a second code never changes
            // "Healthy".
            if (statusCodes.Length == 1 || statusCodes[0] == 2)
            {
                return text;
            }
            switch (statusCodes[1])
            {
                case 32768:
                    text += "--No Contact";
                    break;
                case 32769:
                    text += "--Lost Communication";
                    break;
                case 32770:
                    text += "--No Heartbeat";
                    break;
                case 32771:
                    text += "--Heartbeat Paused";
                    break;
                case 32772:
                    text += "--Application Critical";
                    break;
                case 32773:
                    text += "--Application Health Unknown";
                    break;
                case 32774:
                    text += "--Non-Application Error";
                    break;
            }
            return text;
        }

        /// <summary>
        /// CIM delivers a boxed DateTime. The as-cast to DateTime? succeeds only for that type, so
        /// a string or any other value gives DateTime.MinValue.
        /// </summary>
        private static DateTime ToLocalDate(object value)
        {
            if (value == null)
            {
                return DateTime.MinValue;
            }
            DateTime? dateTime = value as DateTime?;
            if (!dateTime.HasValue)
            {
                return DateTime.MinValue;
            }
            // ToLocalTime converts a value of kind Utc or Unspecified as if it were UTC and leaves
            // a value of kind Local unchanged.
            return dateTime.GetValueOrDefault().ToLocalTime();
        }

        /// <summary>
        /// Parses a 25-character DMTF date: characters 0-3 are the year, 4-5 the month, 6-7 the
        /// day, 8-9 the hour, 10-11 the minute and 12-13 the second. The first three fraction
        /// digits at 15-17 become milliseconds, so a fraction of 123456 gives 123 ms. The offset at
        /// 21-24 is not read. Non-digit text throws FormatException, and an out-of-range value such
        /// as month 13 throws ArgumentOutOfRangeException.
        /// </summary>
        private static DateTime ParseWmiDate(object value)
        {
            // An unspecified field written as asterisks keeps these defaults: the current year,
            // January, day 1 and midnight.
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
            // The as-cast returns null for non-string values, so any other type becomes
            // DateTime.MinValue in the check below.
            string dmtf = value as string;
            if (string.Empty.Equals(dmtf) || dmtf == null)
            {
                return DateTime.MinValue;
            }
            if (dmtf.Length != 25)
            {
                return DateTime.MinValue;
            }
            string part = dmtf.Substring(0, 4);
            if ("****" != part)
            {
                year = int.Parse(part);
            }
            part = dmtf.Substring(4, 2);
            if ("**" != part)
            {
                month = int.Parse(part);
            }
            part = dmtf.Substring(6, 2);
            if ("**" != part)
            {
                day = int.Parse(part);
            }
            part = dmtf.Substring(8, 2);
            if ("**" != part)
            {
                hour = int.Parse(part);
            }
            part = dmtf.Substring(10, 2);
            if ("**" != part)
            {
                minute = int.Parse(part);
            }
            part = dmtf.Substring(12, 2);
            if ("**" != part)
            {
                second = int.Parse(part);
            }
            // Only three of the six fraction digits are read, so microseconds are dropped rather
            // than rounded.
            part = dmtf.Substring(15, 3);
            if ("***" != part)
            {
                millisecond = int.Parse(part);
            }
            DateTime dateTime = new DateTime(year, month, day, hour, minute, second, millisecond);
            // The constructor gives kind Unspecified, so ToLocalTime treats the parsed fields as
            // UTC and shifts them by the local offset.
            return dateTime.ToLocalTime();
        }

        /// <summary>
        /// Looks up the VM object, follows the Msvm_SettingsDefineState association from the
        /// ManagedElement role to the SettingData role for Msvm_VirtualSystemSettingData, and
        /// returns the first related object. It returns null when there is none.
        /// </summary>
        private static ManagementObject GetVirtualSystemSettingData(string vmName, ManagementScope scope)
        {
            if (!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            ManagementObject virtualMachine = WmiUtilities.GetVirtualMachine(vmName, scope);

            ManagementObjectCollection managementObjectCollection = virtualMachine.GetRelated("Msvm_VirtualSystemSettingData", "Msvm_SettingsDefineState", null, null, "SettingData", "ManagedElement", false, null);
            ManagementObject result = null;
            foreach (ManagementObject settingData in managementObjectCollection)
            {
                result = settingData;
                // The loop stops at the first related object, so extra settings objects are
                // ignored and the order of the collection decides which one is used.
                break;
            }
            return result;
        }
    }
}
