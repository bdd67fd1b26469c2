/*
 * Reads Hyper-V virtual machine data over WMI in one of two ways: through CIM sessions, or through
 * System.Management searchers that first require the process to run as administrator. Each public
 * entry point picks the CIM variant when the mode string is "CIM" or the settings flag is set, and
 * otherwise the System.Management variant. One family pages raw instances into
 * Data.HyperVInstances, another builds VM_SummaryInformation lists, and a third builds
 * VM_NetworkInformation lists. Populate_VM_SummaryInformation only updates entries already in its
 * input list, matched by name, so a summary list must be built first. Private helpers turn numeric
 * state codes and DMTF timestamps into text and DateTime values.
 */
using System;
using CytaTro.Server.DraroTec;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary>
    /// Holds only static methods and static readonly query and namespace strings, so calls share no
    /// mutable state between them.
    /// </summary>
    internal class HyperVQueries
    {
        /// <summary>
        /// Returns whatever the chosen variant returns. The comparison with "CIM" is exact and
        /// case-sensitive. A true settings flag forces CIM even when the caller passes another
        /// mode.
        /// </summary>
        public static int GetVM_Instances(HyperVData Data, DraroTecRequest Request, string vmname, string WMI_COM_MODE, int maxCount)
        {
            if (WMI_COM_MODE == "CIM" || Properties.Settings.Default.WMI_COM_MODE_SET_CIM == true)
            {
                return GetVM_Instances_CIM(Data, Request, vmname, maxCount);
            }
            return GetVM_Instances_MI(Data, Request, vmname, maxCount);
        }

        /// <summary>
        /// Runs InstanceQuery in the namespace chosen by Data.HyperVNamespace and appends a
        /// HyperVInstanceEntry to Data.HyperVInstances for each row that survives paging and
        /// filtering. Request.Offset rows are skipped first, then up to maxCount rows are added,
        /// where 0 means no limit. Example with ten passing rows, Offset 2 and maxCount 3: rows 0
        /// and 1 are skipped (position 2), rows 2 to 4 are added (position 5, taken 3), row 5 hits
        /// the limit, and 5 is returned.
        /// </summary>
        public static int GetVM_Instances_CIM(HyperVData Data, DraroTecRequest Request, string vmname, int maxCount)
        {
            var NS = Hyper_V_Server.Current.GetCimNamespace(Data.HyperVNamespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, Request.ServerName);
            var sess = Hyper_V_Server.Current.Get_CimSession(Request);
            var cim_list = CytaTro.Utils.WMI.WMI_Cim_wrapper.Query(sess, NS, InstanceQuery);

            // taken counts added entries for the maxCount limit. position counts skipped offset
            // rows plus added entries, and it is the return value.
            int taken = 0;
            int position = 0;
            string elementName = string.Empty;
            foreach (var MO in cim_list)
            {
                // The offset is applied to raw query rows before the name filters below. Rows that
                // a filter would later drop still use up offset slots.
                if (Request.Offset != 0L && position < Request.Offset)
                {
                    position++;
                    continue;
                }

                // Checked only after the offset skip, so skipped rows never count against
                // maxCount.
                if (maxCount != 0 && taken >= maxCount) { break; }

                // A null element name becomes the empty string. A non-null name is trimmed before
                // both comparisons below.
                elementName = MO.CimInstanceProperties[StringTable.Get(11932)].Value == null ? string.Empty : MO.CimInstanceProperties[StringTable.Get(11932)].Value.ToString().Trim();
                // Rows whose element name equals their name property are dropped without advancing
                // position or taken. This line and the parses below assume the properties are
                // present and non-null; if one is null or unparsable, the exception leaves the
                // method, and entries already added stay in Data.HyperVInstances.
                if (elementName == MO.CimInstanceProperties[StringTable.Get(8626)].Value.ToString()) { continue; }
                // A blank vmname means no filter. Otherwise the trimmed vmname must match the
                // element name, ignoring case under the current culture.
                if (!CytaTro.Utils.VAR.IsNullOrWhiteSpace(vmname) && !string.Equals(vmname.Trim(), elementName, StringComparison.CurrentCultureIgnoreCase)) { continue; }

                string name = MO.CimInstanceProperties[StringTable.Get(8626)].Value.ToString();
                // The same property is parsed twice: once for the text label, once for the raw
                // numeric value stored beside it. ushort.Parse throws on values outside 0 to
                // 65535.
                string enabledState = CreateEnabledStateUnixString(ushort.Parse(MO.CimInstanceProperties[StringTable.Get(8620)].Value.ToString()));
                ushort enabledStateValue = ushort.Parse(MO.CimInstanceProperties[StringTable.Get(8620)].Value.ToString());
                string requestedState = CreateRequestedStateString(ushort.Parse(MO.CimInstanceProperties[StringTable.Get(8688)].Value.ToString()));
                // The cast expects a ushort array. The helper reads Length at once, so a null
                // array throws here.
                string operationalStatus = CreateOtherEnabledStateString((ushort[])MO.CimInstanceProperties[StringTable.Get(8645)].Value);

                string uptime = string.Empty;
                // A missing or zero value leaves uptime empty instead of formatting a zero span.
                if (MO.CimInstanceProperties[StringTable.Get(8509)].Value != null && ulong.Parse(MO.CimInstanceProperties[StringTable.Get(8509)].Value.ToString()) != 0UL)
                {
                    // The value is in milliseconds. Example: 90061000 ms is 1 day, 1 hour, 1
                    // minute and 1 second before the format string from StringTable is applied.
                    TimeSpan span = TimeSpan.FromMilliseconds(ulong.Parse(MO.CimInstanceProperties[StringTable.Get(8509)].Value.ToString()));
                    uptime = span.ToString(StringTable.Get(8567));
                }

                // The CIM path uses DMTF_GetDateTime because the property value is expected to
                // arrive as a DateTime object. The System.Management variant parses DMTF text
                // instead.
                DateTime? installDate = MO.CimInstanceProperties[StringTable.Get(8361)].Value != null ? DMTF_GetDateTime(MO.CimInstanceProperties[StringTable.Get(8361)].Value) : (DateTime?)null;
                DateTime? lastStateChange = MO.CimInstanceProperties[StringTable.Get(8415)].Value != null ? DMTF_GetDateTime(MO.CimInstanceProperties[StringTable.Get(8415)].Value) : (DateTime?)null;
                DateTime? lastConfigurationChange = MO.CimInstanceProperties[StringTable.Get(9153)].Value != null ? DMTF_GetDateTime(MO.CimInstanceProperties[StringTable.Get(9153)].Value) : (DateTime?)null;

                // A null or zero process id is stored as null. Any other value goes through
                // int.Parse, so a value above int.MaxValue throws.
                int? processId = MO.CimInstanceProperties[StringTable.Get(9648)].Value == null || ulong.Parse(MO.CimInstanceProperties[StringTable.Get(9648)].Value.ToString()) == 0UL
                    ? (int?)null
                    : int.Parse(MO.CimInstanceProperties[StringTable.Get(9648)].Value.ToString());

                Data.HyperVInstances.Add(new HyperVInstanceEntry
                {
                    Name = name,
                    EnabledState = enabledState,
                    EnabledStateValue = enabledStateValue,
                    RequestedState = requestedState,
                    OperationalStatus = operationalStatus,
                    Uptime = uptime,
                    InstallDate = installDate,
                    TimeOfLastStateChange = lastStateChange,
                    TimeOfLastConfigurationChange = lastConfigurationChange,
                    ProcessId = processId,
                    ElementName = elementName
                });
                // Both counters advance only for rows that were actually added.
                position++;
                taken++;
            }

            // The caller gets the number of raw rows consumed by paging, not the count of added
            // entries. With Offset 0, the two are equal.
            return position;
        }

        /// <summary>
        /// Uses the same paging, filtering and entry mapping as the CIM variant, through a
        /// ManagementObjectSearcher. It throws UnauthorizedAccessException before any query when
        /// the process is not an administrator, and it returns count, which counts the same way as
        /// position in the CIM variant.
        /// </summary>
        public static int GetVM_Instances_MI(HyperVData Data, DraroTecRequest Request, string vmname, int maxCount)
        {
            if (CytaTro.Utils.Indentity.IsAdministrator == false) { throw new UnauthorizedAccessException(); }

            int taken = 0;
            int count = 0;
            // Namespace V2 or V1 follows Data.HyperVNamespace. The same string is passed again to
            // GetManagementObjectSearcher together with this scope.
            System.Management.ManagementScope MS = Hyper_V_Server.Current.GetWMIManagementScope(Request, Data.HyperVNamespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);

            System.Management.ObjectQuery SQ = new System.Management.ObjectQuery(InstanceQuery);

            System.Management.ManagementObjectSearcher MOS = Hyper_V_Server.Current.GetManagementObjectSearcher(Request, Data.HyperVNamespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, MS, SQ);

            // The using blocks dispose the searcher and the result collection even when an
            // exception leaves the loop.
            using (MOS)
            {
                using (var MOSI = MOS.Get())
                {
                    string elementName = string.Empty;
                    foreach (System.Management.ManagementObject MO in MOSI)
                    {
                        // Offset skipping comes before filtering, exactly as in the CIM variant,
                        // so both variants consume the same rows for the same query results.
                        if (Request.Offset != 0L && count < Request.Offset)
                        {
                            count++;
                            continue;
                        }

                        if (maxCount != 0 && taken >= maxCount) { break; }

                        // A null element name becomes the empty string. A non-null name is
                        // trimmed.
                        elementName = MO[StringTable.Get(14713)] == null ? string.Empty : MO[StringTable.Get(14713)].ToString().Trim();
                        if (elementName == MO[StringTable.Get(14702)].ToString()) { continue; }
                        // ToLower on both sides makes this a case-insensitive compare under the
                        // current culture. The vmname is trimmed, and a blank vmname disables the
                        // filter.
                        if (!CytaTro.Utils.VAR.IsNullOrWhiteSpace(vmname) && vmname.Trim().ToLower() != elementName.ToLower()) { continue; }

                        string name = MO[StringTable.Get(14702)].ToString();
                        // ushort.Parse throws if the property is null or out of range, and that
                        // ends the whole call.
                        string enabledState = CreateEnabledStateUnixString(ushort.Parse(MO[StringTable.Get(14659)].ToString()));
                        ushort enabledStateValue = ushort.Parse(MO[StringTable.Get(14659)].ToString());
                        string requestedState = CreateRequestedStateString(ushort.Parse(MO[StringTable.Get(14498)].ToString()));
                        // The cast requires a ushort array. A null value fails inside the helper
                        // when it reads Length.
                        string operationalStatus = CreateOtherEnabledStateString((ushort[])MO[StringTable.Get(14573)]);

                        string uptime = string.Empty;
                        // Uptime text is produced only for a present, nonzero millisecond count.
                        // The format string comes from StringTable.
                        if (MO[StringTable.Get(15053)] != null && ulong.Parse(MO[StringTable.Get(15053)].ToString()) != 0UL)
                        {
                            TimeSpan span = TimeSpan.FromMilliseconds(ulong.Parse(MO[StringTable.Get(15053)].ToString()));
                            uptime = span.ToString(StringTable.Get(14872));
                        }

                        // System.Management returns DMTF text here, so DMTF_ParseDateTime is used.
                        // Text that is not exactly 25 characters yields DateTime.MinValue rather
                        // than null.
                        DateTime? installDate = MO[StringTable.Get(14974)] != null ? DMTF_ParseDateTime(MO[StringTable.Get(14974)]) : (DateTime?)null;
                        DateTime? lastStateChange = MO[StringTable.Get(15865)] != null ? DMTF_ParseDateTime(MO[StringTable.Get(15865)]) : (DateTime?)null;
                        DateTime? lastConfigurationChange = MO[StringTable.Get(15839)] != null ? DMTF_ParseDateTime(MO[StringTable.Get(15839)]) : (DateTime?)null;

                        // Same rule as the CIM variant: null or zero becomes null, anything else
                        // must fit in an int.
                        int? processId = MO[StringTable.Get(15811)] != null && ulong.Parse(MO[StringTable.Get(15811)].ToString()) != 0UL
                            ? int.Parse(MO[StringTable.Get(15811)].ToString())
                            : (int?)null;

                        Data.HyperVInstances.Add(new HyperVInstanceEntry
                        {
                            Name = name,
                            EnabledState = enabledState,
                            EnabledStateValue = enabledStateValue,
                            RequestedState = requestedState,
                            OperationalStatus = operationalStatus,
                            Uptime = uptime,
                            InstallDate = installDate,
                            TimeOfLastStateChange = lastStateChange,
                            TimeOfLastConfigurationChange = lastConfigurationChange,
                            ProcessId = processId,
                            ElementName = elementName
                        });
                        // count and taken move together only for added rows. Skipped offset rows
                        // advance count alone.
                        count++;
                        taken++;
                    }

                    // Any exception thrown by Dispose is caught and ignored, so count is still
                    // returned.
                    try { MOSI.Dispose(); } catch { }
                }

                try { MOS.Dispose(); } catch { }
            }

            return count;
        }

        /// <summary>
        /// Same selection rule as GetVM_Instances. last_error is always assigned by the chosen
        /// variant, and it stays empty when no exception was caught.
        /// </summary>
        public static System.Collections.Generic.List<VM_SummaryInformation> GetVM_SummaryInformation(string WMI_COM_MODE, HyperVData Data, DraroTecRequest Request, string vmname, out string last_error)
        {
            if (WMI_COM_MODE == "CIM" || Properties.Settings.Default.WMI_COM_MODE_SET_CIM == true)
            {
                return GetVM_SummaryInformation_CIM(Data, Request, vmname, out last_error);
            }
            else
            {
                return GetVM_SummaryInformation_MI(Data, Request, vmname, out last_error);
            }
        }

        /// <summary>
        /// Builds one VM_SummaryInformation per query row. Each property is read inside its own
        /// try, so a missing or malformed property leaves that field at its default instead of
        /// dropping the row. A failure in the query itself, or while enumerating, is caught and
        /// described in last_error. The entries added before the failure are still returned.
        /// </summary>
        public static System.Collections.Generic.List<VM_SummaryInformation> GetVM_SummaryInformation_CIM(HyperVData Data, DraroTecRequest Request, string vmname, out string last_error)
        {
            // Empty means success. The catch below overwrites it.
            last_error = "";
            // The base query text comes from PS_WHERE_All. A name filter is appended only when
            // vmname is not blank.
            var WHERE_CLAUSE = PS_WHERE_All;

            System.Collections.Generic.List<VM_SummaryInformation> RetVal = new System.Collections.Generic.List<VM_SummaryInformation>();
            try
            {
                if (!CytaTro.Utils.VAR.IsNullOrWhiteSpace(vmname))
                {
                    // The vmname is escaped with EscapeWql before it is placed between the two
                    // fixed fragments. Example: O'Neil becomes O\'Neil.
                    WHERE_CLAUSE = WHERE_CLAUSE + StringTable.Get(16301) + EscapeWql(vmname) + StringTable.Get(16259);
                }

                var NS = Hyper_V_Server.Current.GetCimNamespace(Data.HyperVNamespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, Request.ServerName);
                var sess = Hyper_V_Server.Current.Get_CimSession(Request);

                // The query runs in the namespace chosen by Data.HyperVNamespace, using the
                // session built from the request.
                var cim_list = CytaTro.Utils.WMI.WMI_Cim_wrapper.Query(sess, NS, WHERE_CLAUSE);

                foreach (var MO in cim_list)
                {
                    var ParentPartitionName = "";
                    try
                    {
                        // A null value becomes the empty string. A non-null value is trimmed
                        // before the fixed substring is removed.
                        var rawName = MO.CimInstanceProperties[StringTable.Get(16269)].Value == null ? string.Empty : MO.CimInstanceProperties[StringTable.Get(16269)].Value.ToString().Trim();
                        rawName = rawName.Replace(StringTable.Get(16374), "");
                        // Keeps the text before the first backslash. Example: "abc\def" gives
                        // "abc", and a value with no backslash is kept whole. The result becomes
                        // the vmName that SearchMVM later matches on.
                        ParentPartitionName = rawName.Split('\\')[0];
                    }
                    catch { }

                    DateTime? VM_Created = null;
                    try
                    {
                        // Null stays null. Otherwise DMTF_GetDateTime converts the value to local
                        // time, and a value that is not a DateTime gives DateTime.MinValue.
                        VM_Created = MO.CimInstanceProperties[StringTable.Get(16379)].Value != null ? DMTF_GetDateTime(MO.CimInstanceProperties[StringTable.Get(16379)].Value) : (DateTime?)null;
                    }
                    catch { }

                    var VM_ElementName = "";
                    try
                    {
                        VM_ElementName = MO.CimInstanceProperties[StringTable.Get(16366)].Value == null ? string.Empty : MO.CimInstanceProperties[StringTable.Get(16366)].Value.ToString().Trim();
                    }
                    catch { }

                    var VM_Notes = "";
                    try
                    {
                        VM_Notes = MO.CimInstanceProperties[StringTable.Get(16342)].Value == null ? string.Empty : MO.CimInstanceProperties[StringTable.Get(16342)].Value.ToString().Trim();
                    }
                    catch { }

                    string VM_LivePath = "";
                    try
                    {
                        // Keeps the fourth colon-separated segment. Example: "a:b:c:d:e" gives
                        // "d". With fewer than four segments, the index throws and the catch
                        // leaves the path empty.
                        VM_LivePath = MO.CimInstanceProperties[StringTable.Get(16333)].Value == null ? string.Empty : MO.CimInstanceProperties[StringTable.Get(16333)].Value.ToString().Split(':')[3];
                    }
                    catch { }

                    var VM_Uptime = "";
                    try
                    {
                        // A null value becomes the empty string before the fixed replacement is
                        // applied.
                        VM_Uptime = (MO.CimInstanceProperties[StringTable.Get(16184)].Value?.ToString() ?? "").Replace(StringTable.Get(16166), StringTable.Get(16163));
                    }
                    catch { }

                    ushort VM_EnabledUNIX = 0;
                    try
                    {
                        // A null property makes ToString throw. The catch leaves the status at 0.
                        VM_EnabledUNIX = ushort.Parse(MO.CimInstanceProperties[StringTable.Get(16172)].Value.ToString());
                    }
                    catch { }

                    ushort[] VM_EnabledStateIntegration = null;
                    try
                    {
                        // If the value is not a ushort array, the cast throws and the field stays
                        // null.
                        VM_EnabledStateIntegration = (ushort[])MO.CimInstanceProperties[StringTable.Get(16146)].Value;
                    }
                    catch { }

                    var VM_Installed = "";
                    try
                    {
                        // A numeric value is mapped through CreateOperationalStatusString, so 6
                        // gives "Completed" and 4 gives "". A non-numeric value such as a plain OS
                        // name, or a null value that becomes "", fails int.Parse. The catch then
                        // stores the raw text.
                        VM_Installed = CreateOperationalStatusString(int.Parse(MO.CimInstanceProperties[StringTable.Get(16137)].Value?.ToString() ?? ""));
                    }
                    catch
                    {
                        // A null value gives the empty string here, because this fallback runs
                        // outside any try.
                        VM_Installed = MO.CimInstanceProperties[StringTable.Get(16137)].Value?.ToString() ?? "";
                    }

                    var VM_EnabledState = 0;
                    try
                    {
                        // A null or non-numeric value leaves the state at 0.
                        VM_EnabledState = int.Parse(MO.CimInstanceProperties[StringTable.Get(16243)].Value?.ToString() ?? "");
                    }
                    catch { }

                    var VM_Memory = false;
                    try
                    {
                        // bool.Parse accepts "True" or "False" in any letter case. Anything else,
                        // including null, leaves false.
                        VM_Memory = bool.Parse(MO.CimInstanceProperties[StringTable.Get(16233)].Value?.ToString() ?? "");
                    }
                    catch { }

                    var VM_MemoryUsed = 0L;
                    try
                    {
                        // Memory usage must be parsed before the demand step below, because that
                        // step reads VM_MemoryUsed.
                        VM_MemoryUsed = long.Parse(MO.CimInstanceProperties[StringTable.Get(16204)].Value?.ToString() ?? "");
                    }
                    catch { }

                    var VM_Demand = 0L;
                    try
                    {
                        // int.Parse bounds the percentage to int range, and the result is widened
                        // to long. An unparsable value leaves VM_Demand at 0.
                        long DemandPercent = int.Parse(MO.CimInstanceProperties[StringTable.Get(16048)].Value?.ToString() ?? "");
                        // int.MaxValue marks an unavailable percentage. Demand then stays 0.
                        if (DemandPercent != int.MaxValue)
                        {
                            // Integer arithmetic truncates the result. Example: usage 4096 with
                            // percentage 25 gives 4096 * 75 / 100 = 3072. A percentage over 100
                            // gives a negative value.
                            VM_Demand = (VM_MemoryUsed * (100L - DemandPercent)) / 100L;
                        }
                    }
                    catch { }

                    // Every row yields an entry, even when every property read above failed and
                    // all fields kept their defaults.
                    var summaryInfo = new VM_SummaryInformation();

                    summaryInfo.SetVmName(ParentPartitionName);
                    summaryInfo.SetCreatinData(VM_Created);
                    summaryInfo.SetElementName(VM_ElementName);
                    summaryInfo.SetNotes(VM_Notes);
                    summaryInfo.SetLiveServerPath(VM_LivePath);
                    summaryInfo.SetUptime(VM_Uptime);
                    summaryInfo.SetStatusInformation(VM_EnabledUNIX);
                    summaryInfo.SetOperationalStatusAll(VM_EnabledStateIntegration);
                    summaryInfo.SetGuestOperatingSystem(VM_Installed);
                    summaryInfo.SetMemoryDemand(VM_Demand);
                    summaryInfo.SetIntegrationServicesEnabledState(VM_EnabledState);
                    summaryInfo.SetMemoryUsage(VM_MemoryUsed);
                    summaryInfo.SetStartupMemoryRequired(VM_Memory);

                    RetVal.Add(summaryInfo);
                }
            }
            catch (System.Exception Ex)
            {
                // Ex.ToString() brings in the exception type, message and stack trace. Entries
                // already in RetVal are returned with the error.
                last_error = $"GetVM_SummaryInformation_CIM Error {Ex}";
            }

            return RetVal;
        }

        /// <summary>
        /// Fetches data for the single VM named by vmname by invoking
        /// GetAffectedElementsByStatusDetails on the Msvm_AffectedJobElement service object. Each
        /// returned property is then copied into one VM_SummaryInformation by property name. The
        /// administrator check throws before the try, so that case never reaches last_error. Other
        /// failures set last_error and return an empty list, because the entry is added only at the
        /// end of the try.
        /// </summary>
        public static System.Collections.Generic.List<VM_SummaryInformation> GetModelVM_SummaryInformation_MI(HyperVData Data, DraroTecRequest Request, string vmname, out string last_error)
        {
            if (CytaTro.Utils.Indentity.IsAdministrator == false) { throw new UnauthorizedAccessException(); }

            last_error = "";

            System.Collections.Generic.List<VM_SummaryInformation> RetVal = new System.Collections.Generic.List<VM_SummaryInformation>();
            try
            {
                System.Management.ManagementScope MS = Hyper_V_Server.Current.GetWMIManagementScope(Request, Data.HyperVNamespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);

                // The service object and the scope come from Hyper_V_Server.Current. The method
                // call below runs against this object.
                System.Management.ManagementObject MC1 = Hyper_V_Server.Current.GetServiceObject(MS, "Msvm_AffectedJobElement");

                // May return null when the named machine has no related object. Reading its Path
                // below then throws, and the catch turns that into last_error.
                System.Management.ManagementObject vm = GetVirtualMachineObject(vmname, MS);

                // The array holds the single related object. Its WMI path becomes the only entry
                // in AffectingElements.
                System.Management.ManagementObject[] jobs = new System.Management.ManagementObject[] { vm };

                // Obtain the in-parameters for the method
                System.Management.ManagementBaseObject inParams = MC1.GetMethodParameters("GetAffectedElementsByStatusDetails");

                // Converts each object into its full WMI object path string, because the method
                // parameter takes paths rather than objects.
                var jobpaths = new string[jobs.Length];
                for (int i = 0; i < jobpaths.Length; i++)
                {
                    jobpaths[i] = jobs[i].Path.Path;
                }

                // The array has 200 slots, and slot i holds i. Slots 5, 6 and 7 are skipped and
                // keep the default 0, so the array reads 0 to 4, then 0, 0, 0, then 8 to 199.
                var StatusDetails = new UInt32[200];
                for (uint i = 0; i < 200; i++)
                {
                    if (i == 5 || i == 6 || i == 7) { continue; }
                    StatusDetails[i] = (ushort)i;
                }

                // Add the input parameters.
                inParams["AffectingElements"] = jobpaths;
                // Both parameters are set on the object returned by GetMethodParameters before
                // InvokeMethod is called.
                inParams["StatusDetails"] = StatusDetails;

                // Execute the method and obtain the return values.
                System.Management.ManagementBaseObject outParams = MC1.InvokeMethod("GetAffectedElementsByStatusDetails", inParams, null);
                VM_SummaryInformation vmo = new VM_SummaryInformation();
                vmo.SetVmName(vmname);
                // Unboxing to uint requires ReturnValue to arrive as a boxed uint. Zero means
                // success.
                if ((uint)outParams.Properties["ReturnValue"].Value == 0)
                {
                    // Every affected element is walked. A property that appears in more than one
                    // element is set again by each, so the last element wins.
                    var props = (System.Management.ManagementBaseObject[])outParams.Properties["AffectedElements"].Value;
                    foreach (var element in props)
                    {
                        // Each property name is compared against a fixed list of names, and the
                        // value is read back from the element by that same name.
                        var dataEnumerator = element.Properties.GetEnumerator();
                        while (dataEnumerator.MoveNext())
                        {
                            var property = dataEnumerator.Current;
                            if (property.Name == null) continue;

                            // Parse failures in the branches below are not caught locally, except
                            // in the demand branch. One bad value ends the method through the
                            // outer catch, and no entry is returned.
                            if (property.Name == StringTable.Get(13874))
                            {
                                vmo.SetIntegrationServicesEnabledState(long.Parse(element[StringTable.Get(13874)]?.ToString() ?? ""));
                            }
                            else if (property.Name == StringTable.Get(14004))
                            {
                                // DMTF_ParseDateTime returns DateTime.MinValue for a null value or
                                // one that is not 25 characters, so created is never null here.
                                DateTime? created = DMTF_ParseDateTime(element[StringTable.Get(14004)]);
                                vmo.SetCreatinData(created);
                            }
                            else if (property.Name == StringTable.Get(2489))
                            {
                                vmo.SetNotes(element[StringTable.Get(2489)]?.ToString() ?? "");
                            }
                            else if (property.Name == StringTable.Get(2517))
                            {
                                string heartbeat = CreateOperationalStatusString(int.Parse(element[StringTable.Get(2517)]?.ToString() ?? ""));
                                vmo.SetGuestOperatingSystem(heartbeat);
                            }
                            else if (property.Name == StringTable.Get(2307))
                            {
                                // Both inputs are read directly from the element, so the result
                                // does not depend on whether the memory usage property was visited
                                // earlier.
                                long demand = 0L;
                                try
                                {
                                    long used = long.Parse(element[StringTable.Get(13906)]?.ToString() ?? "");
                                    long percent = long.Parse(element[StringTable.Get(2307)]?.ToString() ?? "");
                                    // int.MaxValue marks an unavailable percentage and leaves
                                    // demand at 0. Otherwise the formula matches the bulk summary
                                    // path: usage 2000 at 40 gives 2000 * 60 / 100 = 1200.
                                    if (percent != int.MaxValue)
                                    {
                                        demand = used * (100L - percent) / 100L;
                                    }
                                }
                                catch { }
                                // Reached even when parsing failed, in which case demand is stored
                                // as 0.
                                vmo.SetMemoryDemand(demand);
                            }
                            else if (property.Name == StringTable.Get(2403))
                            {
                                // A value other than "True" or "False" throws and ends the method
                                // through the outer catch.
                                bool startupRequired = bool.Parse(element[StringTable.Get(2403)]?.ToString() ?? "");
                                vmo.SetStartupMemoryRequired(startupRequired);
                            }
                            else if (property.Name == StringTable.Get(13906))
                            {
                                long memoryUsed = long.Parse(element[StringTable.Get(13906)]?.ToString() ?? "");
                                vmo.SetMemoryUsage(memoryUsed);
                            }
                            else if (property.Name == StringTable.Get(2381))
                            {
                                string uptime = element[StringTable.Get(2381)]?.ToString() ?? "";
                                uptime = uptime.Replace(StringTable.Get(2058), StringTable.Get(2167));
                                vmo.SetUptime(uptime);
                            }
                            else if (property.Name == StringTable.Get(2303))
                            {
                                ushort status = ushort.Parse(element[StringTable.Get(2303)]?.ToString() ?? "");
                                vmo.SetStatusInformation(status);
                            }
                            else if (property.Name == StringTable.Get(2452))
                            {
                                ushort[] operationalStatus = (ushort[])element[StringTable.Get(2452)];
                                vmo.SetOperationalStatusAll(operationalStatus);
                            }
                            else if (property.Name == StringTable.Get(13838))
                            {
                                vmo.SetElementName(element[StringTable.Get(13838)]?.ToString() ?? "");
                            }
                        }
                    }
                }
                else
                {
                    // Reached for any nonzero ReturnValue. In that case no properties are copied
                    // into vmo.
                    Hyper_V_Server.Current.throw_useful_error("Get(Model)_VM_SummaryInformation");
                }

                // Disposal happens only on the path with no exception. The catch path leaves both
                // parameter objects to the garbage collector.
                Hyper_V_Server.Current.DisposeIfAble(inParams);
                Hyper_V_Server.Current.DisposeIfAble(outParams);

                // Holds exactly one entry when the try completes. Its name is the vmname argument,
                // not a value read from WMI.
                RetVal.Add(vmo);
            }
            catch (System.Exception Ex)
            {
                // The error text embeds the whole exception, and the returned list stays empty.
                last_error = $"Get(Model)_VM_SummaryInformation_MI Error: {Ex}";
            }

            return RetVal;
        }

        /// <summary>
        /// Same per-row mapping as GetVM_SummaryInformation_CIM, read through System.Management
        /// with literal property names. The administrator check throws before the try. Other
        /// failures are reported in last_error together with any entries already built.
        /// </summary>
        public static System.Collections.Generic.List<VM_SummaryInformation> GetVM_SummaryInformation_MI(
            HyperVData Data,
            DraroTecRequest Request,
            string vmname,
            out string last_error)
        {
            if (CytaTro.Utils.Indentity.IsAdministrator == false) { throw new UnauthorizedAccessException(); }

            last_error = "";
            // The base query comes from PS_WHERE_All, with the same optional escaped name filter
            // as the CIM variant.
            var WHERE_CLAUSE = PS_WHERE_All;

            System.Collections.Generic.List<VM_SummaryInformation> RetVal = new System.Collections.Generic.List<VM_SummaryInformation>();
            try
            {
                if (!CytaTro.Utils.VAR.IsNullOrWhiteSpace(vmname))
                {
                    // EscapeWql runs before concatenation, so a quote or backslash in vmname is
                    // escaped rather than ending the string. Example: a'b becomes a\'b.
                    WHERE_CLAUSE = WHERE_CLAUSE + StringTable.Get(3480) + EscapeWql(vmname) + StringTable.Get(3582);
                }

                System.Management.ManagementScope MS = Hyper_V_Server.Current.GetWMIManagementScope(Request, Data.HyperVNamespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);

                System.Management.ObjectQuery SQ = new System.Management.ObjectQuery(WHERE_CLAUSE);

                System.Management.ManagementObjectSearcher MOS = Hyper_V_Server.Current.GetManagementObjectSearcher(Request, Data.HyperVNamespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, MS, SQ);

                using (MOS)
                {
                    using (var MOSI = MOS.Get())
                    {
                        foreach (System.Management.ManagementObject MO in MOSI)
                        {
                            var ParentPartitionName = "";
                            try
                            {
                                // A null name becomes the empty string. A non-null name is trimmed
                                // before the prefix removal.
                                var rawName = MO["Name"] == null ? string.Empty : MO["Name"].ToString().Trim();
                                rawName = rawName.Replace("Microsoft:", "");
                                // Example: "Microsoft:ABC\xyz" loses the prefix to become
                                // "ABC\xyz", and the split keeps "ABC".
                                ParentPartitionName = rawName.Split('\\')[0];
                            }
                            catch { }

                            DateTime? VM_Created = null;
                            try
                            {
                                // The value is DMTF text. A value that is not exactly 25
                                // characters yields DateTime.MinValue, not null.
                                VM_Created = MO["InstallDate"] != null ? DMTF_ParseDateTime(MO["InstallDate"]) : (DateTime?)null;
                            }
                            catch { }

                            var VM_ElementName = "";
                            try
                            {
                                VM_ElementName = MO["ElementName"] == null ? string.Empty : MO["ElementName"].ToString().Trim();
                            }
                            catch { }

                            var VM_Notes = "";
                            try
                            {
                                VM_Notes = MO["Notes"] == null ? string.Empty : MO["Notes"].ToString().Trim();
                            }
                            catch { }

                            string VM_LivePath = "";
                            try
                            {
                                // __PATH is the object path WMI supplies for every instance. The
                                // fourth colon-separated segment is kept, and with fewer than four
                                // segments the catch leaves the path empty.
                                VM_LivePath = MO["__PATH"] == null ? string.Empty : MO["__PATH"].ToString().Split(':')[3];
                            }
                            catch { }

                            var VM_Uptime = "";
                            try
                            {
                                // The millisecond count is stored as raw text. Unlike the CIM
                                // variant, no replacement is applied.
                                VM_Uptime = MO["OnTimeInMilliseconds"]?.ToString() ?? "";
                            }
                            catch { }

                            var VM_EnabledUNIX = (ushort)0;
                            try
                            {
                                // A null EnabledState makes ToString throw, and the catch keeps 0.
                                VM_EnabledUNIX = ushort.Parse(MO["EnabledState"].ToString());
                            }
                            catch { }

                            ushort[] VM_EnabledStateIntegration = null;
                            try
                            {
                                VM_EnabledStateIntegration = (ushort[])MO["OperationalStatus"];
                            }
                            catch { }

                            var VM_Installed = "";
                            try
                            {
                                // A numeric value maps through CreateOperationalStatusString, so
                                // 12 gives "Committed". A non-numeric value falls to the catch,
                                // which keeps the raw text.
                                VM_Installed = CreateOperationalStatusString(int.Parse(MO["GuestOperatingSystem"]?.ToString() ?? ""));
                            }
                            catch
                            {
                                // Runs outside any try. A null value gives "".
                                VM_Installed = MO["GuestOperatingSystem"]?.ToString() ?? "";
                            }

                            var VM_EnabledState = 0;
                            try
                            {
                                VM_EnabledState = int.Parse(MO["IntegrationServicesEnabledState"]?.ToString() ?? "");
                            }
                            catch { }

                            var VM_Memory = false;
                            try
                            {
                                VM_Memory = bool.Parse(MO["StartupMemoryRequired"]?.ToString() ?? "");
                            }
                            catch { }

                            var VM_MemoryUsed = 0L;
                            try
                            {
                                VM_MemoryUsed = long.Parse(MO["MemoryUsage"]?.ToString() ?? "");
                            }
                            catch { }

                            var VM_Demand = 0L;
                            try
                            {
                                // int.MaxValue marks an unavailable percentage and leaves demand
                                // 0. Otherwise demand is usage * (100 - percent) / 100 in integer
                                // arithmetic, which relies on MemoryUsage having been parsed just
                                // above.
                                long DemandPercent = int.Parse(MO["PercentageMemoryDemand"]?.ToString() ?? "");
                                if (DemandPercent != int.MaxValue)
                                {
                                    VM_Demand = (VM_MemoryUsed * (100L - DemandPercent)) / 100L;
                                }
                            }
                            catch { }

                            // Every row produces an entry, whatever individual reads failed.
                            var summaryInfo = new VM_SummaryInformation();

                            summaryInfo.SetVmName(ParentPartitionName);
                            summaryInfo.SetCreatinData(VM_Created);
                            summaryInfo.SetElementName(VM_ElementName);
                            summaryInfo.SetNotes(VM_Notes);
                            summaryInfo.SetLiveServerPath(VM_LivePath);
                            summaryInfo.SetUptime(VM_Uptime);
                            summaryInfo.SetStatusInformation(VM_EnabledUNIX);
                            summaryInfo.SetOperationalStatusAll(VM_EnabledStateIntegration);
                            summaryInfo.SetGuestOperatingSystem(VM_Installed);
                            summaryInfo.SetMemoryDemand(VM_Demand);
                            summaryInfo.SetIntegrationServicesEnabledState(VM_EnabledState);
                            summaryInfo.SetMemoryUsage(VM_MemoryUsed);
                            summaryInfo.SetStartupMemoryRequired(VM_Memory);

                            RetVal.Add(summaryInfo);
                        }

                        try { MOSI.Dispose(); } catch { }
                    }

                    try { MOS.Dispose(); } catch { }
                }
            }
            catch (System.Exception Ex)
            {
                // Entries built before the failure remain in the returned list.
                last_error = $"Get(Fixed)_VM_SummaryInformation_MI Error: {Ex}";
            }

            return RetVal;
        }

        /// <summary>
        /// Only the codes 2, 6, 12 and 13 have labels. Every other code, including 0, returns the
        /// empty string.
        /// </summary>
        private static string CreateOperationalStatusString(int value)
        {
            switch (value)
            {
                case 2: return "Dormant";
                case 6: return "Completed";
                case 12: return "Committed";
                case 13: return "Pending";
                default: return "";
            }
        }

        /// <summary>
        /// CIM is chosen when the mode is exactly "CIM" or the settings flag is true. Neither
        /// variant pages its results.
        /// </summary>
        public static System.Collections.Generic.List<VM_NetworkInformation> GetVM_NetworkInformation(HyperVData Data, DraroTecRequest Request, string vmname, string WMI_COM_MODE)
        {
            if (WMI_COM_MODE == "CIM" || Properties.Settings.Default.WMI_COM_MODE_SET_CIM == true)
            {
                return GetVM_NetworkInformation_CIM(Data, Request, vmname);
            }
            return GetVM_NetworkInformation_MI(Data, Request, vmname);
        }

        /// <summary>
        /// Throws UnauthorizedAccessException for non-administrators, then runs NetworkQuery and
        /// adds one VM_NetworkInformation per row. A row is added when its derived name survives
        /// the vmname filter, or for every row when vmname is blank. A row whose name cannot be
        /// derived is skipped rather than failing the call. Query or enumeration errors are not
        /// caught here and reach the caller.
        /// </summary>
        public static System.Collections.Generic.List<VM_NetworkInformation> GetVM_NetworkInformation_MI(HyperVData Data, DraroTecRequest Request, string vmname)
        {
            if (CytaTro.Utils.Indentity.IsAdministrator == false) { throw new UnauthorizedAccessException(); }

            System.Collections.Generic.List<VM_NetworkInformation> RetVal = new System.Collections.Generic.List<VM_NetworkInformation>();
            // Declared outside the loop but overwritten for every row before use, so no value
            // carries over between rows.
            string VM_Name = "";

            System.Management.ManagementScope MS = Hyper_V_Server.Current.GetWMIManagementScope(Request, Data.HyperVNamespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);

            System.Management.ObjectQuery SQ = new System.Management.ObjectQuery(NetworkQuery);

            System.Management.ManagementObjectSearcher MOS = Hyper_V_Server.Current.GetManagementObjectSearcher(Request, Data.HyperVNamespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, MS, SQ);

            using (MOS)
            {
                using (var MOSI = MOS.Get())
                {
                    foreach (System.Management.ManagementObject MO in MOSI)
                    {
                        try
                        {
                            // A null value becomes "" before the fixed substring is removed, and
                            // the text before the first backslash is kept.
                            var rawName = (MO[StringTable.Get(3104)]?.ToString() ?? "").Replace(StringTable.Get(3093), "");
                            VM_Name = rawName.Split('\\')[0];
                            // An exact, case-sensitive compare with the untrimmed vmname, unlike
                            // the case-insensitive matching in the instance queries.
                            if (!CytaTro.Utils.VAR.IsNullOrWhiteSpace(vmname) && VM_Name != vmname)
                            {
                                continue;
                            }
                        }
                        catch
                        {
                            // An exception while reading the name drops only this row.
                            continue;
                        }

                        // Each of the four array properties is joined into one string with this
                        // separator.
                        var separator = StringTable.Get(3085);

                        var statusText = "";
                        try
                        {
                            // A missing or null array leaves the field empty. Example: {"x","y"}
                            // becomes "x", then the separator, then "y".
                            var values = (string[])MO[StringTable.Get(3087)];
                            if (values != null) { statusText = string.Join(separator, values); }
                        }
                        catch { }

                        var adapterName = "";
                        try
                        {
                            var values = (string[])MO[StringTable.Get(3199)];
                            if (values != null) { adapterName = string.Join(separator, values); }
                        }
                        catch { }

                        var addresses = "";
                        try
                        {
                            var values = (string[])MO[StringTable.Get(3168)];
                            if (values != null) { addresses = string.Join(separator, values); }
                        }
                        catch { }

                        var virtualSwitch = "";
                        try
                        {
                            var values = (string[])MO[StringTable.Get(3156)];
                            if (values != null) { virtualSwitch = string.Join(separator, values); }
                        }
                        catch { }

                        var heartbeat = false;
                        try
                        {
                            heartbeat = bool.Parse(MO[StringTable.Get(3164)]?.ToString() ?? "");
                        }
                        catch { }

                        // AdaptorId receives the derived machine name, not an adapter identifier
                        // read from the row.
                        RetVal.Add(new VM_NetworkInformation
                        {
                            CurrentHeartBeatStatus = statusText,
                            Heartbeat = heartbeat,
                            AdapterName = adapterName,
                            AdaptorId = VM_Name,
                            IPAdresss = addresses,
                            VirtualSwitch = virtualSwitch
                        });
                    }

                    // Dispose failures are caught and ignored, so RetVal is still returned.
                    try { MOSI.Dispose(); } catch { }
                }

                try { MOS.Dispose(); } catch { }

                // Returning from inside the using block still disposes the searcher.
                return RetVal;
            }
        }

        /// <summary>
        /// Builds the same network list through a CIM session, with the same name derivation,
        /// filter and joins. It performs no administrator check. Query errors are not caught and
        /// reach the caller.
        /// </summary>
        public static System.Collections.Generic.List<VM_NetworkInformation> GetVM_NetworkInformation_CIM(HyperVData Data, DraroTecRequest Request, string vmname)
        {
            System.Collections.Generic.List<VM_NetworkInformation> RetVal = new System.Collections.Generic.List<VM_NetworkInformation>();
            string VM_Name = "";

            var NS = Hyper_V_Server.Current.GetCimNamespace(Data.HyperVNamespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, Request.ServerName);
            var sess = Hyper_V_Server.Current.Get_CimSession(Request);

            // Results come from NetworkQuery in the namespace chosen by Data.HyperVNamespace.
            var cim_list = CytaTro.Utils.WMI.WMI_Cim_wrapper.Query(sess, NS, NetworkQuery);

            foreach (var MO in cim_list)
            {
                try
                {
                    // A null value becomes "" before the fixed substring is removed.
                    var rawName = (MO.CimInstanceProperties[StringTable.Get(3136)].Value?.ToString() ?? "").Replace(StringTable.Get(4021), "");
                    VM_Name = rawName.Split('\\')[0];
                    // The vmname compare is exact and case-sensitive. A blank vmname keeps every
                    // row.
                    if (!CytaTro.Utils.VAR.IsNullOrWhiteSpace(vmname) && VM_Name != vmname)
                    {
                        continue;
                    }
                }
                catch
                {
                    continue;
                }

                // The same separator joins every array field of this row.
                var separator = StringTable.Get(4013);

                var statusText = "";
                try
                {
                    // A null value or a non-string-array value leaves the text empty. A cast
                    // failure is caught.
                    var values = (string[])MO.CimInstanceProperties[StringTable.Get(4015)].Value;
                    if (values != null) { statusText = string.Join(separator, values); }
                }
                catch { }

                var adapterName = "";
                try
                {
                    var values = (string[])MO.CimInstanceProperties[StringTable.Get(3999)].Value;
                    if (values != null) { adapterName = string.Join(separator, values); }
                }
                catch { }

                var addresses = "";
                try
                {
                    var values = (string[])MO.CimInstanceProperties[StringTable.Get(3968)].Value;
                    if (values != null) { addresses = string.Join(separator, values); }
                }
                catch { }

                var virtualSwitch = "";
                try
                {
                    var values = (string[])MO.CimInstanceProperties[StringTable.Get(4084)].Value;
                    if (values != null) { virtualSwitch = string.Join(separator, values); }
                }
                catch { }

                var heartbeat = false;
                try
                {
                    // Only "True" or "False", in any letter case, parse. Anything else leaves
                    // false.
                    heartbeat = bool.Parse(MO.CimInstanceProperties[StringTable.Get(4092)].Value?.ToString() ?? "");
                }
                catch { }

                // As in the System.Management variant, AdaptorId carries the derived machine name.
                RetVal.Add(new VM_NetworkInformation
                {
                    CurrentHeartBeatStatus = statusText,
                    Heartbeat = heartbeat,
                    AdapterName = adapterName,
                    AdaptorId = VM_Name,
                    IPAdresss = addresses,
                    VirtualSwitch = virtualSwitch
                });
            }

            // An empty list means no row matched or the query returned nothing.
            return RetVal;
        }

        /// <summary>
        /// A linear scan that returns the first entry whose vmName equals the given name, using an
        /// ordinal, case-sensitive compare. Duplicate names resolve to the earliest entry. A null
        /// vmName throws, and the callers catch that by skipping the row.
        /// </summary>
        private static VM_SummaryInformation SearchMVM(System.Collections.Generic.List<VM_SummaryInformation> vM_SummaryInformation, string parentPartitionName)
        {
            foreach (var Vm in vM_SummaryInformation)
            {
                if (Vm.vmName.Equals(parentPartitionName))
                {
                    return Vm;
                }
            }

            // Returned when nothing matches. The callers then skip the WMI row.
            return null;
        }

        // Hyper V Real Time Statics 
        public static void Populate_VM_SummaryInformation(string WMI_COM_MODE, HyperVData Data, DraroTecRequest Request, System.Collections.Generic.List<VM_SummaryInformation> Input)
        {
            // Updates Input in place and returns nothing. Entries absent from the WMI results keep
            // their current values.
            if (WMI_COM_MODE == "CIM" || Properties.Settings.Default.WMI_COM_MODE_SET_CIM == true)
            {
                Populate_VM_SummaryInformation_CIM(Data, Request, Input);
            }
            else
            {
                Populate_VM_SummaryInformation_MI(Data, Request, Input);
            }
        }

        /// <summary>
        /// Lists virtual machine rows and copies per-row state into the matching entry of Input. It
        /// never adds or removes entries, so Input must already hold entries named as derived
        /// below. Every value is parsed in its own try, and its setter is called only after a
        /// successful parse, so a bad value leaves the entry's previous value in place. Throws
        /// UnauthorizedAccessException for non-administrators.
        /// </summary>
        public static void Populate_VM_SummaryInformation_MI(HyperVData Data, DraroTecRequest Request, System.Collections.Generic.List<VM_SummaryInformation> Input)
        {
            if (CytaTro.Utils.Indentity.IsAdministrator == false) { throw new UnauthorizedAccessException(); }

            // Reassigned for every row, and rows without a match are skipped, so the code after
            // the name block always sees the entry for the current row.
            VM_SummaryInformation vmo = null;

            System.Management.ManagementScope MS = Hyper_V_Server.Current.GetWMIManagementScope(Request, Data.HyperVNamespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);

            System.Management.ObjectQuery SQ = null;

            // Filters on the Caption text, so only rows with exactly that caption are returned.
            SQ = new System.Management.ObjectQuery("SELECT * FROM Msvm_ComputerSystem WHERE Caption = 'Virtual Machine'");

            System.Management.ManagementObjectSearcher MOS = Hyper_V_Server.Current.GetManagementObjectSearcher(Request, Data.HyperVNamespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, MS, SQ);

            using (MOS)
            {
                using (var MOSI = MOS.Get())
                {
                    foreach (System.Management.ManagementObject MO in MOSI)
                    {
                        try
                        {
                            // The split happens before the prefix removal. Example:
                            // "Microsoft:ABC\x" splits to "Microsoft:ABC", which then becomes
                            // "ABC".
                            var PN = (MO["ElementName"]?.ToString() ?? "").Split(new char[] { '\\' })[0].Replace("Microsoft:", "");
                            // Rows with this name are skipped before any lookup.
                            if (PN == "Hyper-V Processes") { continue; }

                            // Matching uses the same case-sensitive equality as SearchMVM. A
                            // mismatch in case means the entry is never updated.
                            vmo = SearchMVM(Input, PN);

                            if (vmo == null) { continue; }
                        }
                        catch
                        {
                            // A failure while deriving the name or searching skips only this row.
                            continue;
                        }

                        var TransportType = 0L;
                        try
                        {
                            // A null value becomes "", long.Parse throws, and the setter is
                            // skipped.
                            TransportType = long.Parse(MO["EnhancedSessionTransportType"] == null ? string.Empty : MO["EnhancedSessionTransportType"].ToString().Trim());
                            vmo.Set_EnhancedSessionTransportType(TransportType);
                        }
                        catch
                        {
                        }

                        var HBEn = false;
                        try
                        {
                            // If this parse fails, HBEn stays false. That sends the heartbeat
                            // logic below down the disabled branch.
                            HBEn = bool.Parse(MO["HeartbeatEnabled"].ToString());
                            vmo.Set_HeartbeatEnabled(HBEn);
                        }
                        catch
                        {
                        }

                        var UpTime = 0L;
                        try
                        {
                            // A null value becomes "", long.Parse throws, and the entry keeps its
                            // earlier uptime.
                            UpTime = long.Parse(MO["OnTimeInMilliseconds"] == null ? string.Empty : MO["OnTimeInMilliseconds"].ToString().Trim());

                            vmo.Set_OnTimeInMilliseconds(UpTime);
                        }
                        catch
                        {
                        }

                        var State = 0L;
                        try
                        {
                            // The state name comes from StringTable. A null or non-numeric value
                            // leaves the entry's state untouched.
                            State = long.Parse(MO[StringTable.Get(3754)] == null ? string.Empty : MO[StringTable.Get(3754)].ToString().Trim());
                            vmo.Set_State_Enum(State);
                        }
                        catch
                        {
                        }

                        // Chooses the heartbeat text. With the heartbeat enabled, an integration
                        // state of 2 gives "Heartbeat is up". Otherwise the memory percentage from
                        // the entry decides: above 80 gives "high risk", 0 to 80 gives "is down",
                        // negative gives "Unknown", and int.MaxValue leaves "". Example: state 3
                        // and 85 gives "Heartbeat high risk".
                        try
                        {
                            string HeartbeatText = "";
                            if (HBEn == true)
                            {
                                // A null or non-numeric integration state throws, the outer catch
                                // skips Set_Heartbeat, and the previous heartbeat text stays in
                                // place.
                                var Value = int.Parse(MO["IntegrationServicesEnabledState"]?.ToString() ?? "") == 2;
                                if (Value == true)
                                {
                                    HeartbeatText = "Heartbeat is up";
                                }
                                else if (vmo != null)
                                {
                                    var Value2 = vmo.Get_Memory_PercentageUptime();
                                    // int.MaxValue marks an unavailable percentage, and the text
                                    // then stays empty.
                                    if (Value2 != int.MaxValue)
                                    {
                                        if (Value2 >= 0)
                                        {
                                            if (Value2 > 80)
                                            {
                                                HeartbeatText = "Heartbeat high risk";
                                            }
                                            else
                                            {
                                                HeartbeatText = "Heartbeat is down";
                                            }
                                        }
                                        else
                                        {
                                            HeartbeatText = "Unknown";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With the heartbeat disabled, the text is "Heartbeat is not
                                // available" only when Get_Memory_MatchingHistorical returns true.
                                // Otherwise it is "".
                                if (vmo != null)
                                {
                                    if (vmo.Get_Memory_MatchingHistorical())
                                    {
                                        HeartbeatText = "Heartbeat is not available";
                                    }
                                }
                            }

                            // Reached only when no parse above threw, so a failed read never
                            // overwrites the stored text.
                            vmo.Set_Heartbeat(HeartbeatText);
                        }
                        catch (System.Exception)
                        {

                        }
                    }

                    try { MOSI.Dispose(); } catch { }
                }

                try { MOS.Dispose(); } catch { }
            }
        }

        /// <summary>
        /// Follows the same matching, update and heartbeat rules as the System.Management variant,
        /// through a CIM session and a query string from StringTable. It performs no administrator
        /// check. Only the query call itself can throw to the caller, because per-row work is
        /// wrapped.
        /// </summary>
        public static void Populate_VM_SummaryInformation_CIM(HyperVData Data, DraroTecRequest Request, System.Collections.Generic.List<VM_SummaryInformation> Input)
        {
            VM_SummaryInformation vmo = null;

            var NS = Hyper_V_Server.Current.GetCimNamespace(Data.HyperVNamespace == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, Request.ServerName);
            var sess = Hyper_V_Server.Current.Get_CimSession(Request);

            // The braces that follow only scope the loop. They add no using or disposal.
            var cim_list = CytaTro.Utils.WMI.WMI_Cim_wrapper.Query(sess, NS, StringTable.Get(3814));
            {
                foreach (var MO in cim_list)
                {
                    try
                    {
                        // A null ElementName becomes the empty string. A non-null one is trimmed
                        // before the backslash split.
                        var rawName = MO.CimInstanceProperties["ElementName"].Value == null ? string.Empty : MO.CimInstanceProperties["ElementName"].Value.ToString().Trim();
                        // Example: "Microsoft:ABC\x" keeps "Microsoft:ABC" after the split, and
                        // the prefix removal leaves "ABC".
                        var PN = rawName.Split(new char[] { '\\' })[0].Replace("Microsoft:", "");
                        if (PN == "Hyper-V Processes") { continue; }

                        // An unmatched or failing row is skipped, so later steps always work on
                        // the entry for this row.
                        vmo = SearchMVM(Input, PN);

                        if (vmo == null) { continue; }
                    }
                    catch { continue; }

                    var TransportType = 0L;
                    try
                    {
                        // A null value becomes "", which long.Parse rejects. The setter is then
                        // skipped and the prior value stays.
                        TransportType = long.Parse(MO.CimInstanceProperties["EnhancedSessionTransportType"].Value == null ? string.Empty : MO.CimInstanceProperties["EnhancedSessionTransportType"].Value.ToString().Trim());
                        vmo.Set_EnhancedSessionTransportType(TransportType);
                    }
                    catch { }

                    var HBEn = false;
                    try
                    {
                        // A null value becomes "", bool.Parse throws, and HBEn stays false for the
                        // heartbeat logic below.
                        HBEn = bool.Parse(MO.CimInstanceProperties["HeartbeatEnabled"].Value == null ? string.Empty : MO.CimInstanceProperties["HeartbeatEnabled"].Value.ToString().Trim());
                        vmo.Set_HeartbeatEnabled(HBEn);
                    }
                    catch { }

                    var UpTime = 0L;
                    try
                    {
                        // The entry's uptime changes only when the value parses as a long.
                        UpTime = long.Parse(MO.CimInstanceProperties["OnTimeInMilliseconds"].Value == null ? string.Empty : MO.CimInstanceProperties["OnTimeInMilliseconds"].Value.ToString().Trim());
                        vmo.Set_OnTimeInMilliseconds(UpTime);
                    }
                    catch { }

                    var StateEnum = 0L;
                    try
                    {
                        // The property name comes from StringTable. A failed parse leaves the
                        // stored state unchanged.
                        StateEnum = long.Parse(MO.CimInstanceProperties[StringTable.Get(428)].Value == null ? string.Empty : MO.CimInstanceProperties[StringTable.Get(428)].Value.ToString().Trim());
                        vmo.Set_State_Enum(StateEnum);
                    }
                    catch { }

                    // Same heartbeat decision as the System.Management variant. An integration
                    // state of 2 gives "Heartbeat is up", and otherwise the memory percentage
                    // picks the text. Example: state 3 and 40 gives "Heartbeat is down".
                    try
                    {
                        string HeartbeatText = "";
                        if (HBEn == true)
                        {
                            // A null integration state becomes "", and int.Parse throws. The outer
                            // catch then leaves the entry's heartbeat text as it was.
                            var Value = int.Parse(MO.CimInstanceProperties["IntegrationServicesEnabledState"].Value == null ? string.Empty : MO.CimInstanceProperties["IntegrationServicesEnabledState"].Value.ToString().Trim()) == 2;
                            if (Value == true)
                            {
                                HeartbeatText = "Heartbeat is up";
                            }
                            else if (vmo != null)
                            {
                                // int.MaxValue means no percentage and leaves the text empty. A
                                // negative value gives "Unknown".
                                var Value2 = vmo.Get_Memory_PercentageUptime();
                                if (Value2 != int.MaxValue)
                                {
                                    if (Value2 >= 0)
                                    {
                                        if (Value2 > 80)
                                        {
                                            HeartbeatText = "Heartbeat high risk";
                                        }
                                        else
                                        {
                                            HeartbeatText = "Heartbeat is down";
                                        }
                                    }
                                    else
                                    {
                                        HeartbeatText = "Unknown";
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (vmo != null)
                            {
                                if (vmo.Get_Memory_MatchingHistorical())
                                {
                                    HeartbeatText = "Heartbeat is not available";
                                }
                            }
                        }

                        // Skipped whenever a parse above throws, so a row that fails to parse
                        // keeps the earlier heartbeat text.
                        vmo.Set_Heartbeat(HeartbeatText);
                    }
                    catch (System.Exception)
                    {

                    }
                }
            }
        }

        /// <summary>Convert a hyper-v numerical value into a state object.</summary>
        /// <param name="value">An unsigned 16-bit integer to identify the state of the virtual machine.</param>
        /// <returns>Returns a new string value that represents the state.</returns>
        private static string CreateEnabledStateUnixString(ushort value)
        {
            string RetVal = string.Empty;
            // Codes 0 to 10 and a set of codes from 32768 upward have labels. Some labels repeat,
            // for example "Dormant" for both 9 and 32768.
            switch (value)
            {
                case 0: RetVal = "Unknown"; break;
                case 1: RetVal = "Other"; break;
                case 2: RetVal = "Running"; break;
                case 3: RetVal = "Off"; break;
                case 4: RetVal = "Stopped"; break;
                case 5: RetVal = "In Service"; break;
                case 6: RetVal = "No Contact"; break;
                case 7: RetVal = "Lost Communication"; break;
                case 8: RetVal = "Aborted"; break;
                case 9: RetVal = "Dormant"; break;
                case 10: RetVal = "Supporting Entity in Error"; break;
                case 32768: RetVal = "Dormant"; break;
                case 32769: RetVal = "Supporting Entity in Error"; break;
                case 32770: RetVal = "Supporting Entity in Error"; break;
                case 32771: RetVal = "Power Off"; break;
                case 32773: RetVal = "Saved"; break;
                case 32774: RetVal = "Paused"; break;
                case 32776: RetVal = "Starting"; break;
                case 32777: RetVal = "Snapshotting"; break;
                // Unlisted codes come back as decimal text. Example: 32775 gives "32775".
                default: RetVal = value.ToString(); break;
            }

            return RetVal;
        }

        /// <summary>
        /// Only 5, 20 and 25 have labels. Example: 3 gives "3".
        /// </summary>
        private static string CreateRequestedStateString(ushort value)
        {
            string RetVal = "";
            switch (value)
            {
                case 5: RetVal = "No Change"; break;
                case 20: RetVal = "Other"; break;
                case 25: RetVal = "Power Off"; break;
                default: RetVal = value.ToString(); break;
            }

            return RetVal;
        }

        /// <summary>
        /// Builds text from the first two array elements. The first picks a prefix, and an unlisted
        /// value gives none. The second appends a suffix unless the first is 2. Examples: {5,
        /// 32773} gives "Warning: Saved", {2, 32773} gives "Critical: ", {3} gives "Information: ",
        /// and {4, 32774} gives "Paused". Elements after the second are ignored, and a null array
        /// throws.
        /// </summary>
        private static string CreateOtherEnabledStateString(ushort[] value)
        {
            string RetVal = string.Empty;

            // An empty array yields the empty string.
            if (value.Length == 0) { return RetVal; }

            switch (value[0])
            {
                case 2: RetVal = "Critical: "; break;
                case 3: RetVal = "Information: "; break;
                case 5: RetVal = "Warning: "; break;
                case 10: RetVal = "Hyper-V Processes - Critical: "; break;
                case 11: RetVal = "Hyper-V Processes: "; break;
                case 15: RetVal = "Hyper-V Processes - Warning: "; break;
            }

            // A single element yields the prefix alone, which may be empty.
            if (value.Length == 1) { return RetVal; }

            else
            if (value[0] == 2) { return RetVal; }

            // An unlisted second value adds nothing, so only the prefix is returned.
            switch (value[1])
            {
                case 32768: RetVal += "Dormant"; break;
                case 32769: RetVal += "Supporting Entity In Error"; break;
                case 32770: RetVal += "Completed"; break;
                case 32771: RetVal += "Power Off"; break;
                case 32772: RetVal += "Paused--Critical Disk Space"; break;
                case 32773: RetVal += "Saved"; break;
                case 32774: RetVal += "Paused"; break;
            }

            return RetVal;
        }

        #region Utils
        /// <summary>
        /// Returns DateTime.MinValue for null or for any value that is not a DateTime. Otherwise it
        /// returns the value converted with ToLocalTime. A value of kind Unspecified is treated as
        /// UTC during that conversion.
        /// </summary>
        private static DateTime DMTF_GetDateTime(object input)
        {
            if (input == null) { return DateTime.MinValue; }
            var nullform = input as DateTime?;
            if (nullform == null) { return DateTime.MinValue; }
            var converted = nullform.Value;
            return converted.ToLocalTime();
        }

        /// <summary>
        /// Parses 25-character DMTF text of the form yyyymmddHHMMSS.mmmmmmsUUU. A field made of
        /// asterisks keeps its default. Only the first three microsecond digits are used, as
        /// milliseconds, and the trailing UTC offset is ignored. A field that is neither digits nor
        /// asterisks throws FormatException, and out-of-range parts throw
        /// ArgumentOutOfRangeException from the DateTime constructor.
        /// </summary>
        private static DateTime DMTF_ParseDateTime(object input)
        {
            // The defaults apply only to asterisk fields: the current year, January, day 1 and
            // midnight.
            int year = DateTime.Now.Year;
            int month = 1;
            int day = 1;
            int hour = 0;
            int minute = 0;
            int second = 0;
            int millisec = 0;

            if (input == null) { return DateTime.MinValue; }
            string strDMTF = input as string;
            // Input that is not a string also ends up here, because the as-cast gives null.
            if (string.Empty.Equals(strDMTF) || strDMTF == null) { return DateTime.MinValue; }
            // Any length other than exactly 25 returns DateTime.MinValue, without partial parsing.
            if (strDMTF.Length != 25) { return DateTime.MinValue; }

            // Fixed offsets: year 0 to 3, month 4 to 5, day 6 to 7, hour 8 to 9, minute 10 to 11,
            // second 12 to 13. Index 14 is the separator dot.
            string tmp = strDMTF.Substring(0, 4);
            if ("****" != tmp)
            {
                year = Convert.ToInt32(tmp);
            }
            tmp = strDMTF.Substring(4, 2);
            if ("**" != tmp)
            {
                month = Convert.ToInt32(tmp);
            }

            tmp = strDMTF.Substring(6, 2);
            if ("**" != tmp)
            {
                day = Convert.ToInt32(tmp);
            }

            tmp = strDMTF.Substring(8, 2);
            if ("**" != tmp)
            {
                hour = Convert.ToInt32(tmp);
            }

            tmp = strDMTF.Substring(10, 2);
            if ("**" != tmp)
            {
                minute = Convert.ToInt32(tmp);
            }

            tmp = strDMTF.Substring(12, 2);
            if ("**" != tmp)
            {
                second = Convert.ToInt32(tmp);
            }

            // Only the first three digits after the dot are read, so finer precision is dropped.
            tmp = strDMTF.Substring(15, 3);
            if ("***" != tmp)
            {
                millisec = Convert.ToInt32(tmp);
            }

            // The constructed DateTime has kind Unspecified, so ToLocalTime treats it as UTC and
            // shifts it by the local offset.
            DateTime RetVal = new DateTime(year, month, day, hour, minute, second, millisec);
            return RetVal.ToLocalTime();
        }

        /// <summary>
        /// Throws for non-administrators. It then looks up the object named by vmname and returns
        /// the first object related to it under the association and role arguments from
        /// StringTable. It returns null when nothing is related.
        /// </summary>
        private static System.Management.ManagementObject GetVirtualMachineObject(string vmname, System.Management.ManagementScope MS)
        {
            if (CytaTro.Utils.Indentity.IsAdministrator == false) { throw new UnauthorizedAccessException(); }

            // A failure in this lookup is not caught here and goes to the caller.
            System.Management.ManagementObject vm = Hyper_V_Server.Current.GetManagementObject(vmname, MS);
            System.Management.ManagementObjectCollection related = vm.GetRelated(StringTable.Get(914), StringTable.Get(1008), null, null, StringTable.Get(1003), StringTable.Get(991), false, null);
            System.Management.ManagementObject RetVal = null;
            // Only the first related object is used. The rest of the collection is ignored.
            foreach (System.Management.ManagementObject MO in related)
            {
                RetVal = MO;
                break;
            }

            return RetVal;
        }

        private static string EscapeWql(string value)
        {
            // Backslashes are doubled first, so the backslashes added for quotes are not doubled
            // again. Example: a'b\c becomes a\'b\\c. If quotes were handled first, each added
            // backslash would be doubled as well.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }
        #endregion

        /// <summary>
        /// Data.HyperVNamespace picks between these two namespace paths in every query method.
        /// </summary>
        private static readonly string NamespaceV1 = @"root/virtualization";
        private static readonly string NamespaceV2 = @"root/virtualization/v2";
        /// <summary>
        /// Loaded once from StringTable when the type is first initialized, and shared by every
        /// call.
        /// </summary>
        private static readonly string InstanceQuery = StringTable.Get(773);
        private static readonly string PS_WHERE_All = StringTable.Get(729);
        private static readonly string NetworkQuery = StringTable.Get(1515);
    }
}
