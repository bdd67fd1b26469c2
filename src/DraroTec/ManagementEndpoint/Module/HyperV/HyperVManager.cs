/*
 * Reads Hyper-V virtual machine data from a host through either CIM sessions or System.Management
 * WMI searchers, and turns each returned instance into entry objects. Each public operation has a
 * dispatcher that picks the CIM variant when a version argument equals a fixed text or the
 * RuntimeInformationOS.IsWindows8Point1OrNewer check passes, and the WMI variant otherwise. The
 * WMI variants, the method-call summary and the setting-data lookup throw
 * PlatformNotSupportedException off Windows. GetVirtualMachines* append to data.VirtualMachines
 * and return how many rows they consumed, and GetSummaryInformation* and GetNetworkInformation*
 * return new lists. UpdateRuntimeInformation* then writes runtime counters and a health text into
 * an existing summary list, so it depends on a summary call made first, while private helpers map
 * numeric state codes to text and convert CIM or fixed-width text timestamps to local DateTime
 * values.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Management.Infrastructure;
using CytaTro.Server.DraroTec;

namespace DraroTec.ManagementEndpoint.Module.HyperV;

internal partial class HyperVManager
{
    /// <summary>
    /// The CIM paths pass the chosen namespace text to String.Format with the name from
    /// GetComputerName(request) as argument, while the WMI paths hand it as given to
    /// CreateManagementScope and CreateManagementObjectSearcher. Whether V1 or V2 is used follows
    /// data.NamespaceVersion.
    /// </summary>
    private static readonly string NamespaceV1 = ictxb.ygxks(47760);
    private static readonly string NamespaceV2 = ictxb.ygxks(47862);
    /// <summary>
    /// Query run by both GetVirtualMachines variants; each returned instance becomes at most one
    /// HyperVInstanceEntry.
    /// </summary>
    private static readonly string ComputerSystemQuery = ictxb.ygxks(47849);
    /// <summary>
    /// Base query for the summary variants; when a name is given, a condition holding the escaped
    /// name is appended to this text rather than a new query being built.
    /// </summary>
    private static readonly string SummaryQuery = ictxb.ygxks(48045);
    /// <summary>
    /// Query shared by both GetNetworkInformation variants; the machine-name filter is applied per
    /// instance in code, not inside this query.
    /// </summary>
    private static readonly string NetworkPortQuery = ictxb.ygxks(47291);

    /// <summary>
    /// Dispatcher: the CIM path is taken when hyperVNamespaceVersion equals a fixed text or when
    /// the OS check passes, so on a host where that check is true the version argument has no
    /// effect. Either way rows are appended to data.VirtualMachines, which is not cleared here, and
    /// the return value is the running request counter described at GetVirtualMachinesCim.
    /// </summary>
    public static int GetVirtualMachines(HyperVData data, DraroTecRequest request, string filter, string hyperVNamespaceVersion, int maxRequests)
    {
        if (hyperVNamespaceVersion == ictxb.ygxks(38859) || RuntimeInformationOS.IsWindows8Point1OrNewer())
            return GetVirtualMachinesCim(data, request, filter, maxRequests);

        return GetVirtualMachinesWmi(data, request, filter, maxRequests);
    }

    /// <summary>
    /// Pages through computer-system instances over CIM. The first GetRequestOffset(request)
    /// instances are counted but not added, and at most maxRequests entries are added, with 0
    /// meaning no limit. The returned count is skipped plus added instances: offset 10, maxRequests
    /// 5 and 30 instances give 10 skipped and 5 added, so 15 is returned. Conversion failures on
    /// any property are not caught and propagate to the caller.
    /// </summary>
    public static int GetVirtualMachinesCim(HyperVData data, DraroTecRequest request, string filter, int maxRequests)
    {
        string hyperVNamespace = String.Format(data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, GetComputerName(request));
        CimSession hyperVCimSession = CreateCimSession(request);

        var hyperVCimInstances = QueryCimInstances(hyperVCimSession, hyperVNamespace, ComputerSystemQuery);
        int entryCount = 0;
        int entryRequests = 0;
        // vmGuid is declared outside the loop but reassigned for every instance before it is read,
        // so no value carries over between iterations.
        string vmGuid = String.Empty;
        foreach (var hyperVCimInstance in hyperVCimInstances)
        {
            // Return only selected Partition
            if (GetRequestOffset(request) != 0 && entryRequests < GetRequestOffset(request))
            {
                // Skipped instances still advance entryRequests, so the returned value includes
                // the offset. The offset check runs before the self-comparison and the filter
                // below, so instances those checks would reject also use up offset slots.
                entryRequests++;
                continue;
            }

            // Limit rows
            if (maxRequests != 0 && entryCount >= maxRequests)
                break;

            // A null identifier becomes an empty string; otherwise it is trimmed, and this trimmed
            // text is both the filter key and the stored VmGuid.
            vmGuid = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39990)].Value == null ? String.Empty : hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39990)].Value.ToString().Trim();

            // Instances whose identifier equals their name property are left out and count toward
            // neither entryCount nor entryRequests. The name property is read without a null
            // check, so a null value there throws NullReferenceException out of the method.
            if (String.Equals(vmGuid, hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39336)].Value.ToString()))
                continue;

            // An empty or whitespace filter accepts every remaining instance; otherwise the
            // trimmed filter must equal the identifier under a current-culture case-insensitive
            // comparison, so a differently cased GUID still matches.
            if (String.IsNullOrWhiteSpace(filter) || String.Equals(filter.Trim(), vmGuid, StringComparison.CurrentCultureIgnoreCase))
            {
                string vmName = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39336)].Value.ToString();
                // The enabled-state property is parsed twice: once for its display text and once
                // as the raw code stored in VmStatusOk. Convert.ToUInt16 throws OverflowException
                // for text outside 0..65535, and nothing here catches it.
                string vmStatus = GetEnabledStateText(Convert.ToUInt16(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39383)].Value.ToString()));
                ushort vmStatusOk = Convert.ToUInt16(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39383)].Value.ToString());
                string vmStatusEx = GetHealthStateText(Convert.ToUInt16(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39360)].Value.ToString()));
                // The cast expects a ushort array; a value of another type throws
                // InvalidCastException, and a null value makes GetOperationalStatusText throw when
                // it reads Length.
                string vmStatusFullEx = GetOperationalStatusText((ushort[])hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39220)].Value);

                // Elapsed time is read as milliseconds, and null or 0 gives an empty string. For
                // example 90,061,000 ms becomes a TimeSpan of 1 day, 1 hour, 1 minute and 1
                // second, which is then formatted with a fixed format string.
                string vmElapsedTime = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39202)].Value == null || Convert.ToUInt64(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39202)].Value.ToString()) == 0 ? String.Empty : TimeSpan.FromMilliseconds(Convert.ToUInt64(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39202)].Value.ToString())).ToString(ictxb.ygxks(39197));

                // Null timestamps stay null; non-null ones go through ToLocalDateTime, which
                // returns DateTime.MinValue when the value is not a DateTime.
                DateTime? vmPowerOn = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39183)].Value == null ? null : ToLocalDateTime(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39183)].Value);
                DateTime? vmTimeOfLastStateChange = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39289)].Value == null ? null : ToLocalDateTime(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39289)].Value);
                DateTime? vmTimeOfLastConfigurationChange = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39259)].Value == null ? null : ToLocalDateTime(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39259)].Value);
                // A processor count of 0 is stored as null, the same as an absent value. A count
                // above Int32.MaxValue passes the UInt64 check but throws OverflowException in
                // Convert.ToInt32.
                int? vmNumberOfProcessors = (hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39247)].Value == null || Convert.ToUInt64(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39247)].Value.ToString()) == 0) ? null : Convert.ToInt32(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(39247)].Value.ToString());

                // Entries go into the caller's list, so repeated calls on the same data accumulate
                // rows.
                data.VirtualMachines.Add(new HyperVInstanceEntry
                {
                    VmName = vmName,
                    VmStatus = vmStatus,
                    VmStatusOk = vmStatusOk,
                    VmStatusEx = vmStatusEx,
                    VmStatusFullEx = vmStatusFullEx,
                    VmElapsedTime = vmElapsedTime,
                    VmPowerOn = vmPowerOn,
                    VmTimeOfLastStateChange = vmTimeOfLastStateChange,
                    VmTimeOfLastConfigurationChange = vmTimeOfLastConfigurationChange,
                    VmNumberOfProcessors = vmNumberOfProcessors,
                    VmGuid = vmGuid
                });
                // Both counters move together for an added row: entryCount drives the maxRequests
                // limit, while entryRequests also carries the skipped offset.
                entryRequests++;
                entryCount++;
            }
        }

        return entryRequests;
    }

    /// <summary>
    /// WMI counterpart of GetVirtualMachinesCim, with the same paging, self-comparison and filter
    /// rules and the same returned count. The filter lowercases both sides before comparing, and
    /// timestamps arrive as text that ParseDmtfDateTime converts, instead of as DateTime values.
    /// </summary>
    public static int GetVirtualMachinesWmi(HyperVData data, DraroTecRequest request, string filter, int maxRequests)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            throw new PlatformNotSupportedException();

        int entryCount = 0;
        int entryRequests = 0;

        // The scope and the searcher both receive the namespace chosen from data.NamespaceVersion;
        // the searcher is built from the request, that scope and the fixed computer-system query.
        var hyperVScope = CreateManagementScope(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);
        var hyperVQuery = new ObjectQuery(ComputerSystemQuery);
        using (var hyperVManagementObjectSearcher = CreateManagementObjectSearcher(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, hyperVScope, hyperVQuery))
        {
            using (var hyperVManagementObjectCollection = hyperVManagementObjectSearcher.Get())
            {
                var vmGuid = String.Empty;

                // Each item is cast to ManagementObject; its indexer returns object values that
                // are converted through ToString below.
                foreach (ManagementObject hyperVCimInstance in hyperVManagementObjectCollection)
                {
                    // Return only selected Partition
                    if (GetRequestOffset(request) != 0 && entryRequests < GetRequestOffset(request))
                    {
                        entryRequests++;
                        continue;
                    }

                    // Limit rows
                    if (maxRequests != 0 && entryCount >= maxRequests)
                        break;

                    vmGuid = hyperVCimInstance[ictxb.ygxks(33843)] == null ? String.Empty : hyperVCimInstance[ictxb.ygxks(33843)].ToString().Trim();

                    if (String.Equals(vmGuid, hyperVCimInstance[ictxb.ygxks(33854)].ToString()))
                        continue;

                    // Both sides are lowercased with the current culture before an equality check,
                    // whereas the CIM variant uses a case-insensitive culture comparison.
                    if (String.IsNullOrWhiteSpace(filter) || filter.Trim().ToLower() == vmGuid.ToLower())
                    {
                        string vmName = hyperVCimInstance[ictxb.ygxks(33854)].ToString();
                        string vmStatus = GetEnabledStateText(Convert.ToUInt16(hyperVCimInstance[ictxb.ygxks(33826)].ToString()));
                        ushort vmStatusOk = Convert.ToUInt16(hyperVCimInstance[ictxb.ygxks(33826)].ToString());
                        string vmStatusEx = GetHealthStateText(Convert.ToUInt16(hyperVCimInstance[ictxb.ygxks(33813)].ToString()));
                        string vmStatusFullEx = GetOperationalStatusText((ushort[])hyperVCimInstance[ictxb.ygxks(33817)]);

                        // Same rule as the CIM variant: null or zero milliseconds give an empty
                        // string, and any other value becomes a TimeSpan formatted with a fixed
                        // format string.
                        string vmElapsedTime = hyperVCimInstance[ictxb.ygxks(33911)] != null && Convert.ToUInt64(hyperVCimInstance[ictxb.ygxks(33911)].ToString()) != 0 ? TimeSpan.FromMilliseconds(Convert.ToUInt64(hyperVCimInstance[ictxb.ygxks(33911)].ToString())).ToString(ictxb.ygxks(33890)) : String.Empty;

                        // ParseDmtfDateTime turns a 25-character value into a local DateTime and
                        // any other length into DateTime.MinValue. Its FormatException or
                        // ArgumentOutOfRangeException on malformed fields is not caught here and
                        // ends the whole call.
                        DateTime? vmPowerOn = hyperVCimInstance[ictxb.ygxks(33876)] == null ? null : ParseDmtfDateTime(hyperVCimInstance[ictxb.ygxks(33876)]);
                        DateTime? vmTimeOfLastStateChange = hyperVCimInstance[ictxb.ygxks(33870)] == null ? null : ParseDmtfDateTime(hyperVCimInstance[ictxb.ygxks(33870)]);
                        DateTime? vmTimeOfLastConfigurationChange = hyperVCimInstance[ictxb.ygxks(34208)] == null ? null : ParseDmtfDateTime(hyperVCimInstance[ictxb.ygxks(34208)]);
                        // As in the CIM variant, 0 and an absent processor count both become null.
                        int? vmNumberOfProcessors = hyperVCimInstance[ictxb.ygxks(34196)] != null && Convert.ToUInt64(hyperVCimInstance[ictxb.ygxks(34196)].ToString()) != 0 ? Convert.ToInt32(hyperVCimInstance[ictxb.ygxks(34196)].ToString()) : null;

                        data.VirtualMachines.Add(new HyperVInstanceEntry
                        {
                            VmName = vmName,
                            VmStatus = vmStatus,
                            VmStatusOk = vmStatusOk,
                            VmStatusEx = vmStatusEx,
                            VmStatusFullEx = vmStatusFullEx,
                            VmElapsedTime = vmElapsedTime,
                            VmPowerOn = vmPowerOn,
                            VmTimeOfLastStateChange = vmTimeOfLastStateChange,
                            VmTimeOfLastConfigurationChange = vmTimeOfLastConfigurationChange,
                            VmNumberOfProcessors = vmNumberOfProcessors,
                            VmGuid = vmGuid
                        });
                        entryRequests++;
                        entryCount++;
                    }
                }

                // The collection is disposed here and again when its using block ends; any
                // exception from this early Dispose is swallowed.
                try
                {
                    hyperVManagementObjectCollection?.Dispose();
                }
                catch
                {
                }
            }

            try
            {
                hyperVManagementObjectSearcher?.Dispose();
            }
            catch
            {
            }
        }

        // Returns skipped plus added instances, as the CIM variant does.
        return entryRequests;
    }

    /// <summary>
    /// Dispatcher for summary data: osVersion equal to a fixed text or a passing OS check selects
    /// CIM, otherwise WMI. Both variants report failures through error instead of throwing, apart
    /// from the WMI variant's PlatformNotSupportedException, which is raised before its try block.
    /// </summary>
    public static List<VM_SummaryInformation> GetSummaryInformation(string osVersion, HyperVData data, DraroTecRequest request, string name, out string error)
    {
        if (osVersion == ictxb.ygxks(33546) || RuntimeInformationOS.IsWindows8Point1OrNewer())
            return GetSummaryInformationCim(data, request, name, out error);

        return GetSummaryInformationWmi(data, request, name, out error);
    }

    /// <summary>
    /// Builds one VM_SummaryInformation per summary instance over CIM. Every property is read
    /// inside its own try/catch, so a bad or absent property leaves that field at its default ('',
    /// null, 0 or false) without losing the rest of the row. Failures outside those blocks, such as
    /// session or query errors, end the loop; error then holds a fixed prefix plus the exception
    /// text, and rows already added are still returned.
    /// </summary>
    public static List<VM_SummaryInformation> GetSummaryInformationCim(HyperVData data, DraroTecRequest request, string name, out string error)
    {
        error = "";

        string whereNameProperty = SummaryQuery;
        var result = new List<VM_SummaryInformation>();

        try
        {
            // With a non-blank name, the escaped name is placed between two fixed pieces appended
            // to the base query, so only matching summaries are requested. Escaping is needed
            // because the name is spliced into query text; a blank name requests every summary
            // instance.
            if (!String.IsNullOrWhiteSpace(name))
                whereNameProperty = whereNameProperty + ictxb.ygxks(33654) + EscapeWqlValue(name) + ictxb.ygxks(33640);

            string hyperVNamespace = String.Format(data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, GetComputerName(request));
            CimSession hyperVCimSession = CreateCimSession(request);

            var hyperVCimInstances = QueryCimInstances(hyperVCimSession, hyperVNamespace, whereNameProperty);

            foreach (var hyperVCimInstance in hyperVCimInstances)
            {
                string vmName = "";
                try
                {
                    // The name is derived from an identifier property: trimmed, a fixed substring
                    // removed, then the part before the first backslash kept. An identifier that
                    // reduces to VM01\xyz yields VM01, and text without a backslash is used whole.
                    // FindSummaryInformation later matches on this value.
                    string vmId = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(33622)].Value == null ? string.Empty : hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(33622)].Value.ToString().Trim();
                    vmId = vmId.Replace(ictxb.ygxks(33627), "");
                    vmName = vmId.Split('\\', StringSplitOptions.None)[0];
                }
                catch
                {
                }

                DateTime? creationTime = null;
                try
                {
                    // CIM delivers this timestamp as a DateTime, so ToLocalDateTime is used here
                    // rather than the text parser of the WMI variant.
                    creationTime = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(33600)].Value == null ? null : ToLocalDateTime(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(33600)].Value);
                }
                catch
                {
                }

                var description = "";
                try
                {
                    description = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(32947)].Value == null ? string.Empty : hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(32947)].Value.ToString().Trim();
                }
                catch
                {
                }

                var displayName = "";
                try
                {
                    displayName = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(32955)].Value == null ? string.Empty : hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(32955)].Value.ToString().Trim();
                }
                catch
                {
                }

                var hostSystemName = "";
                try
                {
                    // Only the fourth colon-separated field is kept: a value a:b:c:d:e yields d. A
                    // value with fewer than four fields throws IndexOutOfRangeException inside the
                    // try, leaving hostSystemName empty.
                    hostSystemName = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(32918)].Value == null ? string.Empty : hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(32918)].Value.ToString().Split(':', StringSplitOptions.None)[3];
                }
                catch
                {
                }

                var state = "";
                try
                {
                    // The raw state text is stored after a fixed substring replacement; unlike
                    // GetVirtualMachines it is not mapped through GetEnabledStateText.
                    state = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(32897)].Value?.ToString() ?? "";
                    state = state.Replace(ictxb.ygxks(32907), ictxb.ygxks(32904));
                }
                catch
                {
                }

                ushort statusCode = 0;
                try
                {
                    // A null value throws on .Value.ToString() and the catch keeps the default 0,
                    // so a stored 0 can mean either no value or a reported 0.
                    statusCode = Convert.ToUInt16(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(33013)].Value.ToString());
                }
                catch
                {
                }

                ushort[] statusDescriptions = null;
                try
                {
                    // A null value stays null, and a value that is not a ushort array fails the
                    // cast and also leaves statusDescriptions null.
                    statusDescriptions = (ushort[])hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(32999)].Value;
                }
                catch
                {
                }

                var heartbeat = "";
                try
                {
                    // Convert.ToInt32 throws FormatException on the empty string used for a null
                    // value and on non-numeric text; the catch then stores the raw property text
                    // instead of mapped text, so a null heartbeat ends up as ''.
                    heartbeat = GetHeartbeatText(Convert.ToInt32(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(32978)].Value?.ToString() ?? ""));
                }
                catch
                {
                    // An exception thrown inside this catch is not handled per property; it
                    // reaches the outer catch and stops the whole loop.
                    heartbeat = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(32978)].Value?.ToString() ?? "";
                }

                int assignedMemoryMb = 0;
                try
                {
                    // A null value becomes '' and throws FormatException, which keeps the default
                    // 0.
                    assignedMemoryMb = Convert.ToInt32(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(32984)].Value?.ToString() ?? "");
                }
                catch
                {
                }

                bool dynamicMemoryEnabled = false;
                try
                {
                    // Convert.ToBoolean accepts only True or False text, in any case and with
                    // surrounding whitespace; anything else, including '', keeps false.
                    dynamicMemoryEnabled = Convert.ToBoolean(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(32818)].Value?.ToString() ?? "");
                }
                catch
                {
                }

                long availableMemory = 0;
                try
                {
                    // This value feeds both MemoryUsage and the pressure calculation below, so it
                    // has to be read before that calculation.
                    availableMemory = Convert.ToInt64(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(32789)].Value?.ToString() ?? "");
                }
                catch
                {
                }

                long averagePressure = 0;
                try
                {
                    // The pressure value is parsed as Int32, and Int32.MaxValue leaves
                    // averagePressure at 0. Otherwise the result is availableMemory scaled by (100
                    // - psa) percent with integer division: 4096 and psa 75 give 4096 * 25 / 100 =
                    // 1024, and 1000 with psa 67 gives 330. A psa above 100 makes the result
                    // negative, which the runtime health rule handles as its own case.
                    long psa = Convert.ToInt32(hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(32793)].Value?.ToString() ?? "");
                    if (psa != Int32.MaxValue)
                    {
                        averagePressure = (availableMemory * (100 - psa)) / 100;
                    }
                }
                catch
                {
                }

                // averagePressure goes to MemoryAvailable, availableMemory to MemoryUsage and the
                // heartbeat text to HealthState. UpdateRuntimeInformation* later reads
                // MemoryAvailable and DynamicMemoryEnabled from these entries.
                result.Add(new VM_SummaryInformation
                {
                    VmName = vmName,
                    CreationTime = creationTime,
                    Description = description,
                    ElementName = displayName,
                    HostSystemName = hostSystemName,
                    EnabledState = state,
                    OperationalStatus = statusCode,
                    StatusDescriptions = statusDescriptions,
                    HealthState = heartbeat,
                    MemoryAvailable = averagePressure,
                    AssignedMemoryMB = assignedMemoryMb,
                    MemoryUsage = availableMemory,
                    DynamicMemoryEnabled = dynamicMemoryEnabled
                });
            }
        }
        catch (Exception ex)
        {
            error = $"{ictxb.ygxks(32777)}{ex}";
        }

        return result;
    }

    /// <summary>
    /// Gets a summary for one named machine by invoking a method on a service object instead of
    /// querying instances. It resolves the machine's setting data, passes its path plus a list of
    /// requested information codes, and folds every recognised returned property into a single
    /// VM_SummaryInformation. When no exception occurs exactly one entry is returned, even if the
    /// method reports a non-zero result; on an exception the list is empty and error holds a fixed
    /// prefix plus the exception text.
    /// </summary>
    public static List<VM_SummaryInformation> GetSummaryInformationByMethod(HyperVData data, DraroTecRequest request, string name, out string error)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            throw new PlatformNotSupportedException();

        error = "";

        var result = new List<VM_SummaryInformation>();

        try
        {
            var hyperVScope = CreateManagementScope(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);

            var msvmVmServiceClass = GetServiceObject(hyperVScope, ictxb.ygxks(36828));
            // GetVirtualSystemSettingData returns null when no related setting data exists; the
            // Path access below then throws NullReferenceException, which ends in error with an
            // empty result.
            var virtualSystemSettingData = GetVirtualSystemSettingData(name, hyperVScope);
            var targetMachines = new ManagementObject[] { virtualSystemSettingData };
            var msvmVmManagementServiceObjectInParameters = msvmVmServiceClass.GetMethodParameters(ictxb.ygxks(36638));
            // The method takes an array of object paths, here of length one.
            var vmPaths = new string[targetMachines.Length];
            for (int i = 0; i < vmPaths.Length; i++)
                vmPaths[i] = targetMachines[i].Path.Path;
            // Requested information codes: 200 slots where slot i holds i, except slots 5, 6 and
            // 7, which stay 0, giving 0,1,2,3,4,0,0,0,8,9 up to 199. Each value is cast to UInt16
            // before being stored in the uint array, which leaves values below 200 unchanged.
            var statusCodes = new uint[200];
            for (int i = 0; i < statusCodes.Length; i++)
                if (i != 5 && i != 6 && i != 7)
                    statusCodes[i] = (UInt16)i;
            msvmVmManagementServiceObjectInParameters[ictxb.ygxks(35876)] = vmPaths;
            msvmVmManagementServiceObjectInParameters[ictxb.ygxks(35729)] = statusCodes;
            // Passing null as the last argument uses default invoke options; the returned object
            // holds the out parameters read below.
            var msvmVmManagementServiceObjectOutParameters = msvmVmServiceClass.InvokeMethod(ictxb.ygxks(36638), msvmVmManagementServiceObjectInParameters, null);

            var summaryInformation = new VM_SummaryInformation();

            summaryInformation.VmName = name;

            // Summary objects are read only when this value is 0. Any other value prints a fixed
            // console message and still returns an entry holding only VmName, while a value that
            // is not a boxed UInt32 throws InvalidCastException and ends in error.
            if ((UInt32)msvmVmManagementServiceObjectOutParameters[ictxb.ygxks(35724)] == 0)
            {
                var msvmSummaryInformation = (ManagementBaseObject[])msvmVmManagementServiceObjectOutParameters[ictxb.ygxks(35824)];

                // When several summary objects come back, they all write into the same
                // summaryInformation, so later objects overwrite fields set by earlier ones.
                foreach (var msvmSummaryInformationObject in msvmSummaryInformation)
                {
                    // Properties are dispatched by name and unlisted names are ignored. Apart from
                    // the pressure branch, no branch catches its own conversion failure, so one
                    // bad value sends the whole call into error with an empty result.
                    foreach (PropertyData msvmSummaryInformationObjectProperty in msvmSummaryInformationObject.Properties)
                    {
                        string propertyName = msvmSummaryInformationObjectProperty.Name;

                        if (propertyName == ictxb.ygxks(35674))
                        {
                            // A null value becomes '' here and Convert.ToInt64 throws
                            // FormatException, failing the whole call.
                            summaryInformation.AssignedMemoryMB = Convert.ToInt64(msvmSummaryInformationObject[ictxb.ygxks(35674)]?.ToString() ?? "");
                        }
                        else if (propertyName == ictxb.ygxks(35792))
                        {
                            summaryInformation.CreationTime = new DateTime?(ParseDmtfDateTime(msvmSummaryInformationObject[ictxb.ygxks(35792)]));
                        }
                        else if (propertyName == ictxb.ygxks(35013))
                        {
                            summaryInformation.ElementName = msvmSummaryInformationObject[ictxb.ygxks(35013)]?.ToString() ?? "";
                        }
                        else if (propertyName == ictxb.ygxks(35238))
                        {
                            // Unlike the query-based variants, a heartbeat that is not an integer
                            // is not caught here and fails the whole call.
                            var heartbeat = GetHeartbeatText(Convert.ToInt32(msvmSummaryInformationObject[ictxb.ygxks(35238)]?.ToString() ?? ""));
                            summaryInformation.HealthState = heartbeat;
                        }
                        else if (propertyName == ictxb.ygxks(46773))
                        {
                            long availableMemoryVal = 0;
                            try
                            {
                                // Both inputs are read straight from the object rather than from
                                // earlier branches, so the result does not depend on property
                                // order. With av 2048 and psa 50 the result is 2048 * 50 / 100 =
                                // 1024; psa equal to Int32.MaxValue, or a conversion failure,
                                // leaves 0.
                                var av = Convert.ToInt64(msvmSummaryInformationObject[ictxb.ygxks(35066)]?.ToString() ?? "");
                                var psa = Convert.ToInt64(msvmSummaryInformationObject[ictxb.ygxks(46773)]?.ToString() ?? "");
                                if (psa != Int32.MaxValue)
                                {
                                    availableMemoryVal = (av * (100 - psa)) / 100;
                                }
                            }
                            catch
                            {
                            }
                            summaryInformation.MemoryAvailable = availableMemoryVal;
                        }
                        else if (propertyName == ictxb.ygxks(46828))
                        {
                            summaryInformation.DynamicMemoryEnabled = Convert.ToBoolean(msvmSummaryInformationObject[ictxb.ygxks(46828)]?.ToString() ?? "");
                        }
                        else if (propertyName == ictxb.ygxks(35066))
                        {
                            summaryInformation.MemoryUsage = Convert.ToInt64(msvmSummaryInformationObject[ictxb.ygxks(35066)]?.ToString() ?? "");
                        }
                        else if (propertyName == ictxb.ygxks(46794))
                        {
                            var notes = msvmSummaryInformationObject[ictxb.ygxks(46794)]?.ToString() ?? "";
                            // The state text gets a fixed substring replacement before being
                            // stored, as in GetSummaryInformationCim.
                            notes = notes.Replace(ictxb.ygxks(47091), ictxb.ygxks(47088));
                            summaryInformation.EnabledState = notes;
                        }
                        else if (propertyName == ictxb.ygxks(46712))
                        {
                            summaryInformation.OperationalStatus = Convert.ToUInt16(msvmSummaryInformationObject[ictxb.ygxks(46712)]?.ToString() ?? "");
                        }
                        else if (propertyName == ictxb.ygxks(34864))
                        {
                            // A null value assigns null, while a value of another type throws
                            // InvalidCastException into error.
                            summaryInformation.StatusDescriptions = (ushort[])msvmSummaryInformationObject[ictxb.ygxks(34864)];
                        }
                        else if (propertyName == ictxb.ygxks(34966))
                        {
                            summaryInformation.Description = msvmSummaryInformationObject[ictxb.ygxks(34966)]?.ToString() ?? "";
                        }
                    }
                }
            }
            else
            {
                // A non-zero result is recorded only by this console message; error stays empty in
                // that case.
                Console.WriteLine(ictxb.ygxks(46956));
            }

            msvmVmManagementServiceObjectInParameters.Dispose();
            msvmVmManagementServiceObjectOutParameters.Dispose();
            result.Add(summaryInformation);
        }
        catch (Exception ex)
        {
            error = $"{ictxb.ygxks(46320)}{ex}";
        }

        return result;
    }

    /// <summary>
    /// WMI counterpart of GetSummaryInformationCim, with the same name filter, per-property
    /// defaults, pressure calculation and field mapping. Timestamps are parsed from text, and the
    /// state text is stored without a substring replacement. Query and searcher failures go to
    /// error, while PlatformNotSupportedException is thrown before the try.
    /// </summary>
    public static List<VM_SummaryInformation> GetSummaryInformationWmi(HyperVData data, DraroTecRequest request, string name, out string error)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            throw new PlatformNotSupportedException();

        error = "";

        string whereNameProperty = SummaryQuery;
        var result = new List<VM_SummaryInformation>();
        try
        {
            // Same filtering rule as the CIM variant: a blank name requests every summary
            // instance, and any other name is escaped before being spliced in.
            if (!String.IsNullOrWhiteSpace(name))
                whereNameProperty = whereNameProperty + ictxb.ygxks(45932) + EscapeWqlValue(name) + ictxb.ygxks(45902);

            var hyperVScope = CreateManagementScope(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);
            var hyperVQuery = new ObjectQuery(whereNameProperty);
            using (var hyperVManagementObjectSearcher = CreateManagementObjectSearcher(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, hyperVScope, hyperVQuery))
            {
                using (var hyperVManagementObjectCollection = hyperVManagementObjectSearcher.Get())
                {
                    foreach (ManagementObject hyperVCimInstance in hyperVManagementObjectCollection)
                    {
                        string vmName = "";
                        try
                        {
                            // Same name derivation as the CIM variant: trim, remove a fixed
                            // substring, then keep the text before the first backslash.
                            string vmId = hyperVCimInstance[ictxb.ygxks(45900)] == null ? string.Empty : hyperVCimInstance[ictxb.ygxks(45900)].ToString().Trim();
                            vmId = vmId.Replace(ictxb.ygxks(45233), "");
                            vmName = vmId.Split('\\', StringSplitOptions.None)[0];
                        }
                        catch
                        {
                        }

                        DateTime? creationTime = null;
                        try
                        {
                            // Creation time is text here and goes through ParseDmtfDateTime, so a
                            // value of the wrong length yields DateTime.MinValue rather than null.
                            creationTime = hyperVCimInstance[ictxb.ygxks(45222)] == null ? null : ParseDmtfDateTime(hyperVCimInstance[ictxb.ygxks(45222)]);
                        }
                        catch
                        {
                        }

                        var description = "";
                        try
                        {
                            description = hyperVCimInstance[ictxb.ygxks(45225)] == null ? string.Empty : hyperVCimInstance[ictxb.ygxks(45225)].ToString().Trim();
                        }
                        catch
                        {
                        }

                        var displayName = "";
                        try
                        {
                            displayName = hyperVCimInstance[ictxb.ygxks(45201)] == null ? string.Empty : hyperVCimInstance[ictxb.ygxks(45201)].ToString().Trim();
                        }
                        catch
                        {
                        }

                        var hostSystemName = "";
                        try
                        {
                            // Fourth colon-separated field, as in the CIM variant; fewer fields
                            // leave the name empty.
                            hostSystemName = hyperVCimInstance[ictxb.ygxks(45196)] == null ? string.Empty : hyperVCimInstance[ictxb.ygxks(45196)].ToString().Split(':', StringSplitOptions.None)[3];
                        }
                        catch
                        {
                        }

                        var state = "";
                        try
                        {
                            state = hyperVCimInstance[ictxb.ygxks(45287)]?.ToString() ?? "";
                        }
                        catch
                        {
                        }

                        ushort statusCode = 0;
                        try
                        {
                            statusCode = Convert.ToUInt16(hyperVCimInstance[ictxb.ygxks(45281)].ToString());
                        }
                        catch
                        {
                        }

                        ushort[] statusDescriptions = null;
                        try
                        {
                            statusDescriptions = (ushort[])hyperVCimInstance[ictxb.ygxks(45267)];
                        }
                        catch
                        {
                        }

                        var heartbeat = "";
                        try
                        {
                            // Same fallback as the CIM variant: if the value does not convert to
                            // an integer, the raw text is stored instead.
                            heartbeat = GetHeartbeatText(Convert.ToInt32(hyperVCimInstance[ictxb.ygxks(45262)]?.ToString() ?? ""));
                        }
                        catch
                        {
                            heartbeat = hyperVCimInstance[ictxb.ygxks(45262)]?.ToString() ?? "";
                        }

                        int assignedMemoryMb = 0;
                        try
                        {
                            assignedMemoryMb = Convert.ToInt32(hyperVCimInstance[ictxb.ygxks(45108)]?.ToString() ?? "");
                        }
                        catch
                        {
                        }

                        bool dynamicMemoryEnabled = false;
                        try
                        {
                            dynamicMemoryEnabled = Convert.ToBoolean(hyperVCimInstance[ictxb.ygxks(45102)]?.ToString() ?? "");
                        }
                        catch
                        {
                        }

                        long availableMemory = 0;
                        try
                        {
                            availableMemory = Convert.ToInt64(hyperVCimInstance[ictxb.ygxks(45057)]?.ToString() ?? "");
                        }
                        catch
                        {
                        }

                        long averagePressure = 0;
                        try
                        {
                            // Same formula as the CIM variant, availableMemory * (100 - psa) / 100
                            // with integer division, and skipped when psa is Int32.MaxValue.
                            long psa = Convert.ToInt32(hyperVCimInstance[ictxb.ygxks(45173)]?.ToString() ?? "");
                            if (psa != Int32.MaxValue)
                            {
                                averagePressure = (availableMemory * (100 - psa)) / 100;
                            }
                        }
                        catch
                        {
                        }

                        result.Add(new VM_SummaryInformation
                        {
                            VmName = vmName,
                            CreationTime = creationTime,
                            Description = description,
                            ElementName = displayName,
                            HostSystemName = hostSystemName,
                            EnabledState = state,
                            OperationalStatus = statusCode,
                            StatusDescriptions = statusDescriptions,
                            HealthState = heartbeat,
                            MemoryAvailable = averagePressure,
                            AssignedMemoryMB = assignedMemoryMb,
                            MemoryUsage = availableMemory,
                            DynamicMemoryEnabled = dynamicMemoryEnabled
                        });
                    }

                    // As in GetVirtualMachinesWmi, the collection and the searcher are disposed
                    // early inside try/catch and again by their using blocks.
                    try
                    {
                        hyperVManagementObjectCollection?.Dispose();
                    }
                    catch
                    {
                    }
                }

                try
                {
                    hyperVManagementObjectSearcher?.Dispose();
                }
                catch
                {
                }
            }
        }
        catch (Exception ex)
        {
            error = $"{ictxb.ygxks(45157)}{ex}";
        }

        return result;
    }

    /// <summary>
    /// Maps a heartbeat code to display text: 2, 6, 12 and 13 each have their own text, and every
    /// other value, including 0 and negatives, shares the default text. Callers convert with
    /// Convert.ToInt32 first, so non-numeric values never reach this method.
    /// </summary>
    private static string GetHeartbeatText(int heartbeat)
    {
        switch (heartbeat)
        {
            case 2:
                return ictxb.ygxks(45129);
            case 6:
                return ictxb.ygxks(45490);
            case 12:
                return ictxb.ygxks(45496);
            case 13:
                return ictxb.ygxks(45480);
            default:
                return ictxb.ygxks(45440);
        }
    }

    /// <summary>
    /// Dispatcher for port data with the same selection rule as the other dispatchers: a fixed
    /// hyperVNamespaceVersion text or a passing OS check chooses CIM.
    /// </summary>
    public static List<VM_NetworkInformation> GetNetworkInformation(HyperVData data, DraroTecRequest request, string name, string hyperVNamespaceVersion)
    {
        if (hyperVNamespaceVersion == ictxb.ygxks(45448) || RuntimeInformationOS.IsWindows8Point1OrNewer())
            return GetNetworkInformationCim(data, request, name);

        return GetNetworkInformationWmi(data, request, name);
    }

    /// <summary>
    /// Lists network port instances over WMI as VM_NetworkInformation rows, optionally limited to
    /// one machine name. There is no outer try/catch, so query failures propagate to the caller,
    /// while a failing property only blanks the field concerned.
    /// </summary>
    public static List<VM_NetworkInformation> GetNetworkInformationWmi(HyperVData data, DraroTecRequest request, string name)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            throw new PlatformNotSupportedException();

        var result = new List<VM_NetworkInformation>();

        // vmName lives outside the loop but is reassigned before any row is added, because a
        // failure in the name block skips the instance.
        string vmName = "";
        var hyperVScope = CreateManagementScope(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);
        var hyperVQuery = new ObjectQuery(NetworkPortQuery);
        using (var hyperVManagementObjectSearcher = CreateManagementObjectSearcher(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, hyperVScope, hyperVQuery))
        {
            using (var hyperVManagementObjectCollection = hyperVManagementObjectSearcher.Get())
            {
                foreach (ManagementObject hyperVCimInstance in hyperVManagementObjectCollection)
                {
                    try
                    {
                        // The name is derived by removing a fixed substring and keeping the part
                        // before the first backslash. The name filter is an exact, case-sensitive
                        // ordinal comparison, unlike the case-insensitive GUID filter of
                        // GetVirtualMachines.
                        string vmId = hyperVCimInstance[ictxb.ygxks(45556)]?.ToString() ?? string.Empty;
                        vmId = vmId.Replace(ictxb.ygxks(45561), "");
                        vmName = vmId.Split('\\', StringSplitOptions.None)[0];
                        if (!String.IsNullOrWhiteSpace(name) && !String.Equals(vmName, name))
                            continue;
                    }
                    catch
                    {
                        continue;
                    }

                    // One fixed delimiter joins every array-valued property of this port, so an
                    // array of three values becomes one string with two delimiters in it.
                    var delimiter = ictxb.ygxks(45521);

                    string portGuid = "";
                    try
                    {
                        // A null array leaves '', and a value that is not a string array throws
                        // InvalidCastException inside the try, also leaving ''.
                        string[] temp = (string[])hyperVCimInstance[ictxb.ygxks(45535)];
                        if (temp != null)
                            portGuid = String.Join(delimiter, temp);
                    }
                    catch
                    {
                    }

                    string portClassName = "";
                    try
                    {
                        string[] temp = (string[])hyperVCimInstance[ictxb.ygxks(45519)];
                        if (temp != null)
                            portClassName = String.Join(delimiter, temp);
                    }
                    catch
                    {
                    }

                    string portSystemClassName = "";
                    try
                    {
                        string[] temp = (string[])hyperVCimInstance[ictxb.ygxks(45364)];
                        if (temp != null)
                            portSystemClassName = String.Join(delimiter, temp);
                    }
                    catch
                    {
                    }

                    string portSystemGuid = "";
                    try
                    {
                        string[] temp = (string[])hyperVCimInstance[ictxb.ygxks(45368)];
                        if (temp != null)
                            portSystemGuid = String.Join(delimiter, temp);
                    }
                    catch
                    {
                    }

                    bool portIsBound = false;
                    try
                    {
                        string temp = hyperVCimInstance[ictxb.ygxks(45344)]?.ToString() ?? "";
                        // Any text other than True or False, in any case, leaves portIsBound
                        // false.
                        portIsBound = Convert.ToBoolean(temp);
                    }
                    catch
                    {
                    }

                    result.Add(new VM_NetworkInformation()
                    {
                        PortGuid = portGuid,
                        PortIsBound = portIsBound,
                        PortClassName = portClassName,
                        VmName = vmName,
                        PortSystemClassName = portSystemClassName,
                        PortSystemGuid = portSystemGuid
                    });
                }

                try
                {
                    hyperVManagementObjectCollection?.Dispose();
                }
                catch
                {
                }
            }

            try
            {
                hyperVManagementObjectSearcher?.Dispose();
            }
            catch
            {
            }

            // The list is returned from inside the outer using block, and both objects are still
            // disposed on the way out.
            return result;
        }
    }

    /// <summary>
    /// CIM counterpart of GetNetworkInformationWmi with the same name filter, delimiter joining and
    /// per-field defaults. It has no platform check and no outer try/catch, so session or query
    /// failures propagate to the caller.
    /// </summary>
    public static List<VM_NetworkInformation> GetNetworkInformationCim(HyperVData data, DraroTecRequest request, string name)
    {
        var result = new List<VM_NetworkInformation>();

        string vmName = "";
        string hyperVNamespace = String.Format(data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, GetComputerName(request));
        CimSession hyperVCimSession = CreateCimSession(request);
        var hyperVCimInstances = QueryCimInstances(hyperVCimSession, hyperVNamespace, NetworkPortQuery);
        foreach (var hyperVCimInstance in hyperVCimInstances)
        {
            try
            {
                // Values come from CimInstanceProperties[...].Value; the name derivation and
                // filter match the WMI variant.
                string vmId = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(45332)].Value?.ToString() ?? string.Empty;
                vmId = vmId.Replace(ictxb.ygxks(45337), "");
                vmName = vmId.Split('\\', StringSplitOptions.None)[0];
                if (!String.IsNullOrWhiteSpace(name) && !String.Equals(vmName, name))
                    continue;
            }
            catch
            {
                continue;
            }

            var delimiter = ictxb.ygxks(45425);

            string portGuid = "";
            try
            {
                string[] temp = (string[])hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(45439)].Value;
                if (temp != null)
                    portGuid = String.Join(delimiter, temp);
            }
            catch
            {
            }

            string portClassName = "";
            try
            {
                string[] temp = (string[])hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(45423)].Value;
                if (temp != null)
                    portClassName = String.Join(delimiter, temp);
            }
            catch
            {
            }

            string portSystemClassName = "";
            try
            {
                string[] temp = (string[])hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(45396)].Value;
                if (temp != null)
                    portSystemClassName = String.Join(delimiter, temp);
            }
            catch
            {
            }

            string portSystemGuid = "";
            try
            {
                string[] temp = (string[])hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(45400)].Value;
                if (temp != null)
                    portSystemGuid = String.Join(delimiter, temp);
            }
            catch
            {
            }

            bool portIsBound = false;
            try
            {
                string temp = hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(45376)].Value?.ToString() ?? "";
                portIsBound = Convert.ToBoolean(temp);
            }
            catch
            {
            }

            result.Add(new VM_NetworkInformation()
            {
                PortGuid = portGuid,
                PortIsBound = portIsBound,
                PortClassName = portClassName,
                VmName = vmName,
                PortSystemClassName = portSystemClassName,
                PortSystemGuid = portSystemGuid
            });
        }

        return result;
    }

    /// <summary>
    /// Linear scan that returns the first entry whose VmName equals vmName under case-sensitive
    /// ordinal comparison, or null when none matches. With duplicate names only the first entry is
    /// ever updated, and since each lookup is O(n), a full update costs instances times entries.
    /// </summary>
    private static VM_SummaryInformation FindSummaryInformation(List<VM_SummaryInformation> summaryInformation, string vmName)
    {
        foreach (VM_SummaryInformation summaryInfo in summaryInformation)
        {
            if (String.Equals(summaryInfo.VmName, vmName))
            {
                return summaryInfo;
            }
        }

        return null;
    }

    /// <summary>
    /// Dispatcher that returns nothing and changes the given summary entries in place. Matching is
    /// by VmName, and the health rule reads MemoryAvailable and DynamicMemoryEnabled, so those
    /// entries need to have been filled by a summary call first.
    /// </summary>
    public static void UpdateRuntimeInformation(string osVersion, HyperVData data, DraroTecRequest request, List<VM_SummaryInformation> vmSummaryInformation)
    {
        if (osVersion == ictxb.ygxks(48820) || RuntimeInformationOS.IsWindows8Point1OrNewer())
        {
            UpdateRuntimeInformationCim(data, request, vmSummaryInformation);
            return;
        }

        UpdateRuntimeInformationWmi(data, request, vmSummaryInformation);
    }

    /// <summary>
    /// For each instance from a fixed runtime query, finds the matching summary entry and stores
    /// page faults, online state, CPU time, context switches and a health text on it. Instances
    /// without a match, or whose name equals a fixed excluded text, are skipped. Each field is set
    /// only when its own conversion succeeds, so a failed field keeps whatever the entry held
    /// before.
    /// </summary>
    public static void UpdateRuntimeInformationWmi(HyperVData data, DraroTecRequest request, List<VM_SummaryInformation> vmSummaryInformation)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            throw new PlatformNotSupportedException();

        VM_SummaryInformation foundVM = null;
        var hyperVScope = CreateManagementScope(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);
        var hyperVQuery = new ObjectQuery(ictxb.ygxks(48816));
        using (var hyperVManagementObjectSearcher = CreateManagementObjectSearcher(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, hyperVScope, hyperVQuery))
        {
            using (var hyperVManagementObjectCollection = hyperVManagementObjectSearcher.Get())
            {
                foreach (ManagementObject hyperVCimInstance in hyperVManagementObjectCollection)
                {
                    string vmName = "";
                    try
                    {
                        // Here the text is split at the first backslash first and the fixed
                        // substring removed afterwards, the reverse of the order used by the
                        // summary variants.
                        string vmId = hyperVCimInstance[ictxb.ygxks(48844)]?.ToString() ?? "";
                        vmName = vmId.Split('\\', StringSplitOptions.None)[0].Replace(ictxb.ygxks(48689), "");
                        if (String.Equals(vmName, ictxb.ygxks(48678)))
                        {
                            continue;
                        }

                        // foundVM is reassigned for every instance, so no entry carries over from
                        // an earlier iteration; a lookup miss skips the instance.
                        foundVM = FindSummaryInformation(vmSummaryInformation, vmName);
                        if (foundVM == null)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                        continue;
                    }

                    long pageFaults = 0;
                    try
                    {
                        // A null value becomes '' and Convert.ToInt64 throws FormatException, so
                        // PageFaults keeps its previous value.
                        pageFaults = Convert.ToInt64(hyperVCimInstance[ictxb.ygxks(48683)] == null ? string.Empty : hyperVCimInstance[ictxb.ygxks(48683)].ToString().Trim());
                        foundVM.PageFaults = pageFaults;
                    }
                    catch
                    {
                    }

                    bool onlineState = false;
                    try
                    {
                        // A null value throws on ToString; onlineState then stays false and the
                        // entry's OnlineState is not changed, but the health rule below still
                        // treats the machine as offline.
                        onlineState = Convert.ToBoolean(hyperVCimInstance[ictxb.ygxks(48667)].ToString());
                        foundVM.OnlineState = onlineState;
                    }
                    catch
                    {
                    }

                    long cpuTimeMs = 0;
                    try
                    {
                        cpuTimeMs = Convert.ToInt64(hyperVCimInstance[ictxb.ygxks(48758)] == null ? string.Empty : hyperVCimInstance[ictxb.ygxks(48758)].ToString().Trim());
                        foundVM.CpuTimeMs = cpuTimeMs;
                    }
                    catch
                    {
                    }

                    long contextSwitches = 0;
                    try
                    {
                        contextSwitches = Convert.ToInt64(hyperVCimInstance[ictxb.ygxks(48762)] == null ? string.Empty : hyperVCimInstance[ictxb.ygxks(48762)].ToString().Trim());
                        foundVM.ContextSwitches = contextSwitches;
                    }
                    catch
                    {
                    }

                    try
                    {
                        string health = "";
                        // Online with the under-memory flag set gives one text; online otherwise
                        // maps MemoryAvailable to one of three texts for below 0, 0 to 80 and
                        // above 80, and Int32.MaxValue leaves ''. Offline with dynamic memory
                        // gives another text, and offline without it gives ''. An online entry
                        // with MemoryAvailable 1024 and the flag false falls in the above-80 case;
                        // with 50 it falls in the 0-to-80 case.
                        if (onlineState)
                        {
                            // A null flag becomes '' and Convert.ToBoolean throws FormatException;
                            // the catch then skips the assignment below, so Health keeps its
                            // previous value.
                            bool health_under_memory = Convert.ToBoolean(hyperVCimInstance[ictxb.ygxks(48740)]?.ToString() ?? "");
                            if (health_under_memory)
                            {
                                health = ictxb.ygxks(48725);
                            }
                            else if (foundVM != null)
                            {
                                long averagePressure = foundVM.MemoryAvailable;
                                if (averagePressure != Int32.MaxValue)
                                {
                                    if (averagePressure < 0)
                                        health = ictxb.ygxks(48734);
                                    else if (averagePressure <= 80)
                                        health = ictxb.ygxks(48710);
                                    else
                                        health = ictxb.ygxks(48706);
                                }
                            }
                        }
                        else if (foundVM != null && foundVM.DynamicMemoryEnabled)
                        {
                            health = ictxb.ygxks(48719);
                        }

                        // Health is overwritten with '' when no case applies, so a rerun clears an
                        // older text.
                        foundVM.Health = health;
                    }
                    catch (Exception)
                    {
                    }
                }

                try
                {
                    hyperVManagementObjectCollection?.Dispose();
                }
                catch
                {
                }
            }

            try
            {
                hyperVManagementObjectSearcher?.Dispose();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// CIM counterpart of UpdateRuntimeInformationWmi, with the same matching, per-field updates
    /// and health rule. Every property here is null-checked and trimmed first, so a null online
    /// state becomes '' and fails Convert.ToBoolean, with the same effect as a null in the WMI
    /// variant. There is no platform check and no surrounding try/catch, so session or query
    /// failures propagate.
    /// </summary>
    public static void UpdateRuntimeInformationCim(HyperVData data, DraroTecRequest request, List<VM_SummaryInformation> vmSummaryInformation)
    {
        VM_SummaryInformation foundVM = null;
        string hyperVNamespace = String.Format(data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, GetComputerName(request));
        CimSession hyperVCimSession = CreateCimSession(request);
        var hyperVCimInstances = QueryCimInstances(hyperVCimSession, hyperVNamespace, ictxb.ygxks(49078));
        foreach (var _hyperVCimInstance in hyperVCimInstances)
        {
            string vmName = "";
            try
            {
                string vmId = _hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(49090)].Value == null ? string.Empty : _hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(49090)].Value.ToString().Trim();
                vmName = vmId.Split('\\', StringSplitOptions.None)[0].Replace(ictxb.ygxks(48951), "");
                if (String.Equals(vmName, ictxb.ygxks(48956)))
                {
                    continue;
                }

                foundVM = FindSummaryInformation(vmSummaryInformation, vmName);
                if (foundVM == null)
                {
                    continue;
                }
            }
            catch
            {
                continue;
            }

            long pageFaults = 0;
            try
            {
                pageFaults = Convert.ToInt64(_hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(48929)].Value == null ? string.Empty : _hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(48929)].Value.ToString().Trim());
                foundVM.PageFaults = pageFaults;
            }
            catch
            {
            }

            bool onlineState = false;
            try
            {
                onlineState = Convert.ToBoolean(_hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(48913)].Value == null ? string.Empty : _hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(48913)].Value.ToString().Trim());
                foundVM.OnlineState = onlineState;
            }
            catch
            {
            }

            long cpuTimeMs = 0;
            try
            {
                cpuTimeMs = Convert.ToInt64(_hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(48908)].Value == null ? string.Empty : _hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(48908)].Value.ToString().Trim());
                foundVM.CpuTimeMs = cpuTimeMs;
            }
            catch
            {
            }

            long contextSwitches = 0;
            try
            {
                contextSwitches = Convert.ToInt64(_hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(49008)].Value == null ? string.Empty : _hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(49008)].Value.ToString().Trim());
                foundVM.ContextSwitches = contextSwitches;
            }
            catch
            {
            }

            try
            {
                string health = "";
                if (onlineState)
                {
                    // As in the WMI variant, a null flag becomes '', Convert.ToBoolean throws
                    // FormatException, and Health is left untouched.
                    bool health_under_memory = Convert.ToBoolean(_hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(49018)].Value == null ? string.Empty : _hyperVCimInstance.CimInstanceProperties[ictxb.ygxks(49018)].Value.ToString().Trim());
                    if (health_under_memory)
                    {
                        health = ictxb.ygxks(49003);
                    }
                    else if (foundVM != null)
                    {
                        long averagePressure = foundVM.MemoryAvailable;
                        if (averagePressure != Int32.MaxValue)
                        {
                            if (averagePressure < 0)
                                health = ictxb.ygxks(48980);
                            else if (averagePressure <= 80)
                                health = ictxb.ygxks(48988);
                            else
                                health = ictxb.ygxks(48984);
                        }
                    }
                }
                else if (foundVM != null && foundVM.DynamicMemoryEnabled)
                {
                    health = ictxb.ygxks(48965);
                }

                foundVM.Health = health;
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Maps an enabled-state code to display text: 0 through 10 and a set of codes from 32768
    /// upward each have a case, and unlisted codes such as 11, 32772 or 32775 come back as their
    /// decimal number. Some pairs share a text: 9 and 32768 use the same call, as do 10 and 32770.
    /// </summary>
    private static string GetEnabledStateText(ushort state)
    {
        string returnVal = String.Empty;
        switch (state)
        {
            case 0:
                returnVal = ictxb.ygxks(48270);
                break;
            case 1:
                returnVal = ictxb.ygxks(48374);
                break;
            case 2:
                returnVal = ictxb.ygxks(48368);
                break;
            case 3:
                returnVal = ictxb.ygxks(48376);
                break;
            case 4:
                returnVal = ictxb.ygxks(48356);
                break;
            case 5:
                returnVal = ictxb.ygxks(48342);
                break;
            case 6:
                returnVal = ictxb.ygxks(48327);
                break;
            case 7:
                returnVal = ictxb.ygxks(48321);
                break;
            case 8:
                returnVal = ictxb.ygxks(48329);
                break;
            case 9:
                returnVal = ictxb.ygxks(48176);
                break;
            case 10:
                returnVal = ictxb.ygxks(48185);
                break;
            case 32768:
                returnVal = ictxb.ygxks(48176);
                break;
            case 32769:
                returnVal = ictxb.ygxks(48160);
                break;
            case 32770:
                returnVal = ictxb.ygxks(48185);
                break;
            case 32771:
                returnVal = ictxb.ygxks(48150);
                break;
            case 32773:
                returnVal = ictxb.ygxks(48153);
                break;
            case 32774:
                returnVal = ictxb.ygxks(48130);
                break;
            case 32776:
                returnVal = ictxb.ygxks(48137);
                break;
            case 32777:
                returnVal = ictxb.ygxks(48241);
                break;
            default:
                returnVal = state.ToString();
                break;
        }

        return returnVal;
    }

    /// <summary>
    /// Maps a health-state code to text for 5, 20 and 25; any other code, for example 30, is
    /// returned as its decimal string.
    /// </summary>
    private static string GetHealthStateText(ushort healthState)
    {
        string returnVal = "";
        switch (healthState)
        {
            case 5:
                returnVal = ictxb.ygxks(48248);
                break;
            case 20:
                returnVal = ictxb.ygxks(48229);
                break;
            case 25:
                returnVal = ictxb.ygxks(48215);
                break;
            default:
                returnVal = healthState.ToString();
                break;
        }

        return returnVal;
    }

    /// <summary>
    /// Builds text from the first one or two codes of an operational-status array. The first code
    /// picks a base text for 2, 3, 5, 10, 11 or 15 and leaves '' otherwise, and a second code in
    /// 32768..32774 is appended unless the array has one element or the first code is 2. So [3,
    /// 32770] gives the text for 3 followed by the text for 32770, [2, 32768] gives only the text
    /// for 2, and [4, 32769] gives only the appended text. A null array throws on Length.
    /// </summary>
    private static string GetOperationalStatusText(ushort[] operationalStatus)
    {
        string returnVal = String.Empty;
        if (operationalStatus.Length == 0)
        {
            return returnVal;
        }

        ushort status = operationalStatus[0];
        switch (status)
        {
            case 2:
                returnVal = ictxb.ygxks(48198);
                break;
            case 3:
                returnVal = ictxb.ygxks(48195);
                break;
            case 5:
                returnVal = ictxb.ygxks(48202);
                break;
            case 10:
                returnVal = ictxb.ygxks(48551);
                break;
            case 11:
                returnVal = ictxb.ygxks(48559);
                break;
            case 15:
                returnVal = ictxb.ygxks(48532);
                break;
        }

        if (operationalStatus.Length == 1 || operationalStatus[0] == 2)
        {
            return returnVal;
        }

        switch (operationalStatus[1])
        {
            case 32768:
                returnVal = returnVal + ictxb.ygxks(48540);
                break;
            case 32769:
                returnVal = returnVal + ictxb.ygxks(48631);
                break;
            case 32770:
                returnVal = returnVal + ictxb.ygxks(48610);
                break;
            case 32771:
                returnVal = returnVal + ictxb.ygxks(48605);
                break;
            case 32772:
                returnVal = returnVal + ictxb.ygxks(48585);
                break;
            case 32773:
                returnVal = returnVal + ictxb.ygxks(48440);
                break;
            case 32774:
                returnVal = returnVal + ictxb.ygxks(48411);
                break;
        }

        return returnVal;
    }

    /// <summary>
    /// Converts a CIM DateTime to local time. Null and non-DateTime values give DateTime.MinValue
    /// rather than an exception. ToLocalTime treats a value of Kind Unspecified as UTC and leaves a
    /// value of Kind Local unchanged.
    /// </summary>
    private static DateTime ToLocalDateTime(object value)
    {
        if (value == null)
        {
            return DateTime.MinValue;
        }

        // The as-cast to DateTime? yields null for any boxed type other than DateTime, such as a
        // string.
        DateTime? val = value as DateTime?;
        if (val == null)
        {
            return DateTime.MinValue;
        }

        DateTime dTTime = (DateTime)val;
        return dTTime.ToLocalTime();
    }

    /// <summary>
    /// Parses a fixed-width 25-character timestamp by position: year at 0-3, month 4-5, day 6-7,
    /// hour 8-9, minute 10-11, second 12-13, and three digits at 15-17 taken as milliseconds;
    /// character 14 and characters 18-24 are not read. A field equal to its fixed placeholder text
    /// keeps its default. Null, a non-string or any other length gives DateTime.MinValue;
    /// non-numeric fields throw FormatException, and impossible values such as month 13 throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static DateTime ParseDmtfDateTime(object value)
    {
        // Defaults for placeholder fields: the year falls back to the current UTC year, the month
        // and day to 1, and the time parts to 0.
        int yr = DateTime.UtcNow.Year;
        int mon = 1;
        int day = 1;
        int hr = 0;
        int min = 0;
        int sec = 0;
        int milsec = 0;
        if (value == null)
        {
            return DateTime.MinValue;
        }

        string valueString = value as string;
        if (String.Equals(String.Empty, valueString) || valueString == null)
        {
            return DateTime.MinValue;
        }

        if (valueString.Length != 25)
        {
            return DateTime.MinValue;
        }

        var srcString = valueString.Substring(0, 4);
        // The year field is compared with its own placeholder text; the two-digit fields share
        // another, and the millisecond field uses a third.
        if (ictxb.ygxks(48510) != srcString)
        {
            yr = Convert.ToInt32(srcString);
        }

        srcString = valueString.Substring(4, 2);
        if (ictxb.ygxks(48505) != srcString)
        {
            mon = Convert.ToInt32(srcString);
        }

        srcString = valueString.Substring(6, 2);
        if (ictxb.ygxks(48505) != srcString)
        {
            day = Convert.ToInt32(srcString);
        }

        srcString = valueString.Substring(8, 2);
        if (ictxb.ygxks(48505) != srcString)
        {
            hr = Convert.ToInt32(srcString);
        }

        srcString = valueString.Substring(10, 2);
        if (ictxb.ygxks(48505) != srcString)
        {
            min = Convert.ToInt32(srcString);
        }

        srcString = valueString.Substring(12, 2);
        if (ictxb.ygxks(48505) != srcString)
        {
            sec = Convert.ToInt32(srcString);
        }

        srcString = valueString.Substring(15, 3);
        if (ictxb.ygxks(48486) != srcString)
        {
            milsec = Convert.ToInt32(srcString);
        }

        // The constructed value has Kind Unspecified, so ToLocalTime treats the parsed fields as
        // UTC and shifts them by the local offset; characters 18-24 play no part in the result.
        DateTime dt = new DateTime(yr, mon, day, hr, min, sec, milsec);
        return dt.ToLocalTime();
    }

    /// <summary>
    /// Returns the first object related to the named machine through GetRelated with fixed
    /// related-class, relationship-class and role arguments, or null when there is none. The false
    /// and null arguments ask for instances rather than class definitions, with default options;
    /// collection order decides which object comes first.
    /// </summary>
    private static ManagementObject GetVirtualSystemSettingData(string vmName, ManagementScope scope)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            throw new PlatformNotSupportedException();

        ManagementObject virtualMachine = GetVirtualMachine(vmName, scope);
        ManagementObjectCollection virtualSystemSettingData = virtualMachine.GetRelated(ictxb.ygxks(48482), ictxb.ygxks(48452), null, null, ictxb.ygxks(47803), ictxb.ygxks(47791), false, null);
        ManagementObject settingData = null;
        foreach (ManagementObject virtualSystemSettingDataInstance in virtualSystemSettingData)
        {
            // Only the first related instance is used; the loop exits after one assignment.
            settingData = virtualSystemSettingDataInstance;
            break;
        }

        return settingData;
    }

    /// <summary>
    /// Escapes a value for a quoted query literal: backslashes are doubled first, then single and
    /// double quotes each get a leading backslash. The order matters, because doubling afterwards
    /// would also double the backslashes just added: it's becomes it\'s and a\b becomes a\\b. A
    /// null value throws NullReferenceException, and callers pass only non-blank names.
    /// </summary>
    private static string EscapeWqlValue(string value)
    {
        return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
    }
}
