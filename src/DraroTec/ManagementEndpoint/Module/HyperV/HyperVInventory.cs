/*
 * Reads Hyper-V virtual machine data over either WMI (System.Management) or CIM
 * (Microsoft.Management.Infrastructure) and turns the rows into HyperVInstanceEntry,
 * VM_SummaryInformation and VM_NetworkInformation objects. Each public operation has a dispatcher
 * that takes the WMI path when provider equals a given constant or Main.IsPowerShellAvailable()
 * returns true, and the CIM path otherwise; the WMI paths throw PlatformNotSupportedException off
 * Windows. Every reader picks its namespace from hyperVData.NamespaceVersion. Instance entries are
 * appended to hyperVData.instanceEntries with offset and limit paging, while summaries come back
 * as lists that FillMemoryInformation later updates in place by machine name, so that list must be
 * built first. Static helpers turn numeric state codes into text and DMTF datetime strings into
 * UTC DateTime values.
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
    /// All members except GetEmptyText are static, so callers never need an instance; the static
    /// fields below are assigned once, when the type is first used.
    /// </summary>
    class HyperVInventory
    {
        /// <summary>
        /// NamespaceV2 is used only when hyperVData.NamespaceVersion equals
        /// HyperVData.NamespaceVersions.V2; any other value of that property falls back to
        /// NamespaceV1 in every reader below.
        /// </summary>
        private static readonly string NamespaceV1 = flkeo.yyywr(3132);
        private static readonly string NamespaceV2 = flkeo.yyywr(3286);
        /// <summary>
        /// InstanceQuery is shared by both instance readers, so a change to it must keep the
        /// property names that both the CIM and the WMI loop read.
        /// </summary>
        private static readonly string InstanceQuery = flkeo.yyywr(3317);
        /// <summary>
        /// SummaryQuery is the base text for both query-based summary readers, which append a name
        /// condition to it when a VM name is given, so it must accept text appended at its end.
        /// </summary>
        private static readonly string SummaryQuery = flkeo.yyywr(3369);
        private static readonly string NetworkQuery = flkeo.yyywr(2587);

        /// <summary>
        /// Returns only the number of entries this call appended to hyperVData.instanceEntries, not
        /// the list's total size. The WMI reader wins whenever PowerShell is reported available,
        /// even if provider names something else; the CIM reader runs only when both tests fail.
        /// Because of the short-circuit, IsPowerShellAvailable is not called when provider already
        /// matches.
        /// </summary>
        public static int GetInstanceEntries(
        HyperVData hyperVData,
        CytaTro.Server.DraroTec.DraroTecRequest request,
        string hostFilter,
        string provider,
        int maxCount
    )
        {
            if (provider == flkeo.yyywr(10117) || Main.IsPowerShellAvailable())
            {
                return GetInstanceEntriesWmi(hyperVData, request, hostFilter, maxCount);
            }
            else
            {
                return GetInstanceEntriesCim(hyperVData, request, hostFilter, maxCount);
            }
        }

        /// <summary>
        /// CIM reader for instance entries, with no platform check, so it is the path that can run
        /// off Windows. A row becomes an entry only if it survives paging, is not a host row and
        /// matches hostFilter. Conversions here are not wrapped in try blocks, so a single
        /// unparsable state value throws out of the method and ends the whole read.
        /// </summary>
        public static int GetInstanceEntriesCim(
        HyperVData hyperVData,
        CytaTro.Server.DraroTec.DraroTecRequest request,
        string hostFilter,
        int maxCount)
        {
            // The namespace name is built from the chosen namespace and request.sComputer, so the
            // same query reaches a remote host when sComputer names one.
            string namespaceName = Main.GetCimNamespace(hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, request.sComputer);
            CimSession session = DeployAPI.GetCIMSession(request);
            IEnumerable<CimInstance> instances = DeployAPI.EnumCimInstances(session, namespaceName, InstanceQuery);
            int added = 0;
            int skipped = 0;
            // Declared outside the loop and overwritten on every accepted row before use, so no
            // value carries over between rows.
            string hostName = string.Empty;
            using (IEnumerator<CimInstance> enumerator = instances.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    CimInstance instance = enumerator.Current;
                    // Skipping happens before the host-row and filter checks, so the offset counts
                    // raw rows, including rows the filter would later drop. Example: iOffset 2
                    // skips the first two rows even if both are host rows.
                    if (request.iOffset != 0 && skipped < request.iOffset)
                    {
                        skipped++;
                        continue;
                    }
                    // The limit is tested only after skipping; maxCount 0 means no limit. With
                    // maxCount 3, the loop breaks on the first row read after the third entry was
                    // added, without reading further rows.
                    if (maxCount != 0 && added >= maxCount)
                    {
                        break;
                    }
                    // A null host-name property becomes an empty string; any other value is
                    // trimmed before the comparisons below.
                    hostName = instance.CimInstanceProperties[flkeo.yyywr(8502)].Value == null ? string.Empty : instance.CimInstanceProperties[flkeo.yyywr(8502)].Value.ToString().Trim();
                    // Rows whose host name equals the machine-name property are left out and not
                    // counted. The right side is not trimmed, so trailing spaces in that property
                    // make the two differ.
                    if (hostName != instance.CimInstanceProperties[flkeo.yyywr(12103)].Value.ToString())
                    {
                        // A blank hostFilter accepts every row; otherwise the trimmed filter must
                        // equal the host name, ignoring case under the current culture.
                        if (string.IsNullOrWhiteSpace(hostFilter) || string.Equals(hostFilter.Trim(), hostName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            string machineName = instance.CimInstanceProperties[flkeo.yyywr(12103)].Value.ToString();
                            // The enabled-state property is converted twice: once into display
                            // text here and once kept as the raw number on the next line. A
                            // non-numeric or out-of-range value throws from Convert.ToUInt16 and
                            // leaves the method.
                            string enabledStateText = GetEnabledStateText(Convert.ToUInt16(instance.CimInstanceProperties[flkeo.yyywr(10963)].Value.ToString()));
                            ushort enabledState = Convert.ToUInt16(instance.CimInstanceProperties[flkeo.yyywr(10963)].Value.ToString());
                            string healthStateText = GetHealthStateText(Convert.ToUInt16(instance.CimInstanceProperties[flkeo.yyywr(10330)].Value.ToString()));
                            // The value is cast straight to ushort[]; GetOperationalStatusText
                            // reads its first element and, in some cases, its second.
                            string operationalStatus = GetOperationalStatusText((ushort[])instance.CimInstanceProperties[flkeo.yyywr(10352)].Value);
                            string upTime;
                            // Null or zero gives an empty uptime string. Otherwise the value is
                            // taken as milliseconds; for example 90061000 becomes a TimeSpan of
                            // one day, one hour, one minute and one second, which is then
                            // formatted with the format text.
                            if (instance.CimInstanceProperties[flkeo.yyywr(13405)].Value != null && Convert.ToUInt64(instance.CimInstanceProperties[flkeo.yyywr(13405)].Value.ToString()) != 0)
                            {
                                TimeSpan onTime = TimeSpan.FromMilliseconds(Convert.ToUInt64(instance.CimInstanceProperties[flkeo.yyywr(13405)].Value.ToString()));
                                upTime = onTime.ToString(flkeo.yyywr(13416));
                            }
                            else
                            {
                                upTime = string.Empty;
                            }
                            DateTime? timeOfLastStateChange;
                            // Unlike the WMI reader, the CIM value is handed to Convert.ToDateTime
                            // as is rather than to ParseDmtfDateTime; only a null property yields
                            // a null timestamp.
                            if (instance.CimInstanceProperties[flkeo.yyywr(13438)].Value != null)
                            {
                                timeOfLastStateChange = new DateTime?(Convert.ToDateTime(instance.CimInstanceProperties[flkeo.yyywr(13438)].Value));
                            }
                            else
                            {
                                timeOfLastStateChange = default(DateTime?);
                            }
                            DateTime? pmActionTimestamp;
                            if (instance.CimInstanceProperties[flkeo.yyywr(13332)].Value != null)
                            {
                                pmActionTimestamp = new DateTime?(Convert.ToDateTime(instance.CimInstanceProperties[flkeo.yyywr(13332)].Value));
                            }
                            else
                            {
                                pmActionTimestamp = default(DateTime?);
                            }
                            DateTime? userLastEnabled;
                            if (instance.CimInstanceProperties[flkeo.yyywr(13354)].Value != null)
                            {
                                userLastEnabled = new DateTime?(Convert.ToDateTime(instance.CimInstanceProperties[flkeo.yyywr(13354)].Value));
                            }
                            else
                            {
                                userLastEnabled = default(DateTime?);
                            }

                            int? pid;
                            // Null or zero leaves Pid null. The zero test reads the value as
                            // UInt64 but the stored value goes through Convert.ToInt32, which
                            // throws OverflowException above int.MaxValue.
                            if (instance.CimInstanceProperties[flkeo.yyywr(13374)].Value == null || Convert.ToUInt64(instance.CimInstanceProperties[flkeo.yyywr(13374)].Value.ToString()) == 0)
                            {
                                pid = default(int?);
                            }
                            else
                            {
                                pid = new int?(Convert.ToInt32(instance.CimInstanceProperties[flkeo.yyywr(13374)].Value.ToString()));
                            }

                            var entries = hyperVData.instanceEntries;
                            // Field mapping as written: InstanceName receives the enabled-state
                            // text, StatusString the health text, OtherEnabledState the
                            // operational-status text, ElementName the formatted uptime and
                            // MachineNameFQDN the trimmed host name.
                            var entry = new HyperVInstanceEntry();
                            entry.MachineName = machineName;
                            entry.InstanceName = enabledStateText;
                            entry.EnabledState = enabledState;
                            entry.StatusString = healthStateText;
                            entry.OtherEnabledState = operationalStatus;
                            entry.ElementName = upTime;
                            entry.TimeOfLastStateChange = timeOfLastStateChange;
                            entry.TimestampOfPmAction = pmActionTimestamp;
                            entry.UserLastEnabled = userLastEnabled;
                            entry.Pid = pid;
                            entry.MachineNameFQDN = hostName;
                            entries.Add(entry);
                            // Only appended entries are counted, and this count is what the method
                            // returns.
                            added++;
                        }
                    }
                }
            }
            return added;
        }

        /// <summary>
        /// This is the WMI reader for instance entries and requires Windows. Like the CIM reader,
        /// it skips the first iOffset rows and stops once maxCount entries have been added.
        /// </summary>
        public static int GetInstanceEntriesWmi(
      HyperVData hyperVData,
      CytaTro.Server.DraroTec.DraroTecRequest request,
      string hostFilter,
      int maxCount)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }

            int count = 0;
            int skipped = 0;

            // The same namespace choice is passed to both GetWMIScope and GetWMIEnumerator so
            // scope and searcher agree.
            var scope = Main.GetWMIScope(request, hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);
            var query = new System.Management.ObjectQuery(InstanceQuery);
            using (var searcher = Main.GetWMIEnumerator(request, hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, scope, query))
            {
                using (var results = searcher.Get())
                {
                    string hostName = string.Empty;
                    foreach (System.Management.ManagementObject item in results)
                    {
                        if (request.iOffset != 0 && skipped < request.iOffset)
                        {
                            skipped++;
                            continue;
                        }
                        if (maxCount != 0 && count >= maxCount)
                        {
                            break;
                        }
                        // The WMI path reads the host name through a different property constant
                        // than the CIM path; null becomes an empty string and other values are
                        // trimmed.
                        hostName = item[flkeo.yyywr(13019)] == null ? string.Empty : item[flkeo.yyywr(13019)].ToString().Trim();
                        if (hostName != item[flkeo.yyywr(13030)].ToString())
                        {
                            // The match lowercases both sides with the current culture and then
                            // compares them exactly, which gives the same outcome as the CIM
                            // path's case-insensitive compare for most names.
                            if (string.IsNullOrWhiteSpace(hostFilter) || hostFilter.Trim().ToLower().Equals(hostName.ToLower()))
                            {
                                string machineName = item[flkeo.yyywr(13030)].ToString();
                                string enabledStateText = GetEnabledStateText(Convert.ToUInt16(item[flkeo.yyywr(13034)].ToString()));
                                ushort enabledState = Convert.ToUInt16(item[flkeo.yyywr(13034)].ToString());
                                string healthStateText = GetHealthStateText(Convert.ToUInt16(item[flkeo.yyywr(13049)].ToString()));
                                string operationalStatus = GetOperationalStatusText((ushort[])item[flkeo.yyywr(12941)]);
                                string upTime;
                                if (item[flkeo.yyywr(12959)] != null && Convert.ToUInt64(item[flkeo.yyywr(12959)].ToString()) != 0)
                                {
                                    TimeSpan onTime = TimeSpan.FromMilliseconds(Convert.ToUInt64(item[flkeo.yyywr(12959)].ToString()));
                                    upTime = onTime.ToString(flkeo.yyywr(12970));
                                }
                                else
                                {
                                    upTime = string.Empty;
                                }
                                DateTime? timeOfLastStateChange;
                                if (item[flkeo.yyywr(12984)] != null)
                                {
                                    // ParseDmtfDateTime returns DateTime.MinValue for a non-string
                                    // or wrong-length value, so only a null property gives a null
                                    // timestamp here; a malformed digit field throws and ends the
                                    // read, because nothing here catches it.
                                    timeOfLastStateChange = new DateTime?(ParseDmtfDateTime(item[flkeo.yyywr(12984)]));
                                }
                                else
                                {
                                    timeOfLastStateChange = default(DateTime?);
                                }
                                DateTime? pmActionTimestamp;
                                if (item[flkeo.yyywr(13142)] != null)
                                {
                                    pmActionTimestamp = new DateTime?(ParseDmtfDateTime(item[flkeo.yyywr(13142)]));
                                }
                                else
                                {
                                    pmActionTimestamp = default(DateTime?);
                                }
                                DateTime? userLastEnabled;
                                if (item[flkeo.yyywr(13172)] != null)
                                {
                                    userLastEnabled = new DateTime?(ParseDmtfDateTime(item[flkeo.yyywr(13172)]));
                                }
                                else
                                {
                                    userLastEnabled = default(DateTime?);
                                }
                                int? pid;
                                // Same rule as the CIM reader: null or zero leaves Pid null, and
                                // any other value must fit in an int.
                                if (item[flkeo.yyywr(13176)] != null && Convert.ToUInt64(item[flkeo.yyywr(13176)].ToString()) != 0)
                                {
                                    pid = new int?(Convert.ToInt32(item[flkeo.yyywr(13176)].ToString()));
                                }
                                else
                                {
                                    pid = default(int?);
                                }
                                var entries = hyperVData.instanceEntries;
                                var entry = new HyperVInstanceEntry();
                                entry.MachineName = machineName;
                                entry.InstanceName = enabledStateText;
                                entry.EnabledState = enabledState;
                                entry.StatusString = healthStateText;
                                entry.OtherEnabledState = operationalStatus;
                                entry.ElementName = upTime;
                                entry.TimeOfLastStateChange = timeOfLastStateChange;
                                entry.TimestampOfPmAction = pmActionTimestamp;
                                entry.UserLastEnabled = userLastEnabled;
                                entry.Pid = pid;
                                entry.MachineNameFQDN = hostName;
                                entries.Add(entry);
                                count++;
                            }
                        }
                    }

                    // This explicit Dispose runs before the using block disposes the collection
                    // again; anything it throws is swallowed, so the count still gets returned.
                    try
                    {
                        results?.Dispose();
                    }
                    catch
                    {
                    }
                }

                try
                {
                    searcher?.Dispose();
                }
                catch
                {
                }
            }

            return count;

        }

        /// <summary>
        /// The error out parameter is empty on success and holds a prefix plus the exception text
        /// on failure. The WMI branch asks for one VM's summary by name, while the CIM branch runs
        /// SummaryQuery, optionally filtered, and can return many rows.
        /// </summary>
        public static List<VM_SummaryInformation> GetSummaryInformation(string provider, HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, String vmName, out string error)
        {
            if (provider == flkeo.yyywr(16333) || Main.IsPowerShellAvailable())
            {
                return GetSummaryInformationWmi(hyperVData, request, vmName, out error);
            }
            else
            {
                return GetSummaryInformationCim(hyperVData, request, vmName, out error);
            }
        }

        /// <summary>
        /// Every property is read in its own try block, so a missing or malformed property leaves
        /// that field at its default and the row is still added. Only a failure in the query or the
        /// enumeration reaches the outer catch, which fills error and keeps the rows added so far.
        /// </summary>
        public static List<VM_SummaryInformation> GetSummaryInformationCim(HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, String vmName, out string error)
        {
            error = "";
            string query = SummaryQuery;
            List<VM_SummaryInformation> summaries = new List<VM_SummaryInformation>();
            try
            {
                // A blank vmName leaves the query unfiltered. Otherwise the escaped name is
                // wrapped between two text pieces; for example the name a'b is inserted as a\'b.
                if (!string.IsNullOrWhiteSpace(vmName))
                {
                    query = query + flkeo.yyywr(16329) + EscapeWqlValue(vmName) + flkeo.yyywr(16367);
                }
                string namespaceName = Main.GetCimNamespace(hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, request.sComputer);
                CimSession session = DeployAPI.GetCIMSession(request);
                IEnumerable<CimInstance> instances = DeployAPI.EnumCimInstances(session, namespaceName, query);
                using (IEnumerator<CimInstance> enumerator = instances.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        CimInstance instance = enumerator.Current;
                        string machineName = "";
                        try
                        {
                            // The trimmed name has one constant removed and is then cut at the
                            // first backslash; "ABC\def" becomes "ABC", and a name without a
                            // backslash is kept whole.
                            string rawName = instance.CimInstanceProperties[flkeo.yyywr(16361)].Value == null ? string.Empty : instance.CimInstanceProperties[flkeo.yyywr(16361)].Value.ToString().Trim();
                            rawName = rawName.Replace(flkeo.yyywr(16370), "");
                            machineName = rawName.Split('\\')[0];

                        }
                        catch
                        {

                        }
                        // Starts as null so that a failed conversion inside the try leaves the
                        // timestamp empty instead of aborting the row.
                        DateTime? timeOfLastStateChange = null;
                        try
                        {
                            DateTime? value;
                            if (instance.CimInstanceProperties[flkeo.yyywr(16263)].Value != null)
                            {
                                value = new DateTime?(Convert.ToDateTime(instance.CimInstanceProperties[flkeo.yyywr(16263)].Value));
                            }
                            else
                            {
                                value = default(DateTime?);
                            }
                            timeOfLastStateChange = value;

                        }
                        catch
                        {
                        }
                        string otherEnabledState = "";
                        try
                        {
                            otherEnabledState = instance.CimInstanceProperties[flkeo.yyywr(16296)].Value == null ? string.Empty : instance.CimInstanceProperties[flkeo.yyywr(16296)].Value.ToString().Trim();

                        }
                        catch
                        {
                        }
                        string statusString = "";
                        try
                        {
                            statusString = instance.CimInstanceProperties[flkeo.yyywr(15453)].Value == null ? string.Empty : instance.CimInstanceProperties[flkeo.yyywr(15453)].Value.ToString().Trim();

                        }
                        catch
                        {

                        }
                        string elementName = "";
                        try
                        {
                            // Keeps only the fourth colon-separated field; "a:b:c:d:e" gives "d".
                            // A value with fewer than four fields throws IndexOutOfRangeException,
                            // which the catch turns into an empty string.
                            elementName = instance.CimInstanceProperties[flkeo.yyywr(15369)].Value == null ? string.Empty : instance.CimInstanceProperties[flkeo.yyywr(15369)].Value.ToString().Split(':')[3];

                        }
                        catch
                        {

                        }
                        string instanceId = "";
                        try
                        {
                            string rawId = instance.CimInstanceProperties[flkeo.yyywr(15412)].Value?.ToString() ?? "";
                            // A null identifier becomes an empty string before one constant in it
                            // is replaced by another.
                            instanceId = rawId.Replace(flkeo.yyywr(15555), flkeo.yyywr(15575));

                        }
                        catch
                        {

                        }
                        UInt16 enabledState = 0;
                        try
                        {
                            // A null property throws NullReferenceException on ToString, which the
                            // catch absorbs, leaving the state at 0.
                            enabledState = Convert.ToUInt16(instance.CimInstanceProperties[flkeo.yyywr(15583)].Value.ToString());

                        }
                        catch
                        {

                        }
                        UInt16[] requestedState = null;
                        try
                        {
                            requestedState = ((UInt16[])instance.CimInstanceProperties[flkeo.yyywr(15503)].Value);

                        }
                        catch
                        {

                        }
                        string subType = "";
                        try
                        {
                            // A numeric value is mapped through GetSubTypeText. When conversion
                            // fails, the catch stores the raw text instead: a null property gives
                            // "" (Convert.ToInt32("") throws FormatException) and a value such as
                            // "abc" is kept as "abc".
                            subType = GetSubTypeText(Convert.ToInt32(instance.CimInstanceProperties[flkeo.yyywr(15524)].Value?.ToString() ?? ""));
                        }
                        catch
                        {
                            subType = instance.CimInstanceProperties[flkeo.yyywr(15524)].Value?.ToString() ?? "";
                        }
                        int healthState = 0;
                        try
                        {
                            // A null property becomes "", which Convert.ToInt32 rejects, so the
                            // health state stays 0 instead of failing the row.
                            healthState = Convert.ToInt32(instance.CimInstanceProperties[flkeo.yyywr(15545)].Value?.ToString() ?? "");

                        }
                        catch
                        {

                        }
                        bool powerManaged = false;
                        try
                        {
                            powerManaged = Convert.ToBoolean(instance.CimInstanceProperties[flkeo.yyywr(15734)].Value?.ToString() ?? "");

                        }
                        catch
                        {

                        }
                        long memory = 0;
                        try
                        {
                            // Read before the percentage block below, which depends on it; a
                            // failure here leaves memory 0 and therefore the computed value 0 as
                            // well.
                            memory = Convert.ToInt64(instance.CimInstanceProperties[flkeo.yyywr(15639)].Value?.ToString() ?? "");
                        }
                        catch
                        {

                        }
                        long percentUsed = 0;
                        try
                        {
                            // The buffer is read as Int32 and int.MaxValue is treated as no value,
                            // which leaves the result 0. Otherwise integer arithmetic gives memory
                            // * (100 - buffer) / 100; memory 4096 with buffer 25 gives 3072, and
                            // buffer -10 gives 4505. The result is in memory's units, not a
                            // percentage.
                            long availableBuffer = Convert.ToInt32(instance.CimInstanceProperties[flkeo.yyywr(15745)].Value?.ToString() ?? "");
                            if (availableBuffer != Int32.MaxValue)
                            {
                                percentUsed = memory * (100 - availableBuffer) / 100;
                            }
                        }
                        catch
                        {

                        }
                        // Each row yields exactly one summary, whatever fields failed above.
                        VM_SummaryInformation summary = new VM_SummaryInformation();
                        summary.MachineName = machineName;
                        summary.NodeTimeOfLastStateChange = timeOfLastStateChange;
                        summary.NodeOtherEnabledState = otherEnabledState;
                        summary.NodeStatusString = statusString;
                        summary.NodeElementName = elementName;
                        summary.NodeInstanceID = instanceId;
                        summary.NodeEnabledState = enabledState;
                        summary.NodeRequestedState = requestedState;
                        summary.NodeVirtualMachineSubType = subType;
                        summary.NodePercentUsed = percentUsed;
                        summary.NodeHealthState = healthState;
                        summary.NodeMemory = memory;
                        summary.NodePowerManaged = powerManaged;
                        summaries.Add(summary);

                    }
                }
            }
            catch (Exception ex)
            {
                // The message is the prefix text followed by the exception's ToString output, so
                // it includes the type and stack trace.
                error = $"{flkeo.yyywr(15778)}{ex}";
            }
            return summaries;
        }

        /// <summary>
        /// Calls a method on a service object for one VM's settings instead of running a query. On
        /// success it returns a list with exactly one summary whose MachineName is vmName
        /// unchanged; a non-zero return value still adds that summary with only the name set. Any
        /// exception, including a conversion failure in the property loop, leaves the list empty
        /// and fills error.
        /// </summary>
        public static List<VM_SummaryInformation> GetSummaryInformationWmi(HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, String vmName, out string error)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }

            error = "";
            List<VM_SummaryInformation> summaries = new List<VM_SummaryInformation>();
            try
            {
                var scope = Main.GetWMIScope(request, hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);
                // The service object comes from Main.GetServiceObject in the chosen scope; its
                // method parameters and invocation below use one method-name constant.
                ManagementObject managementService = Main.GetServiceObject(scope, flkeo.yyywr(1601));
                // GetVirtualSystemSettingData returns null when the VM has no related settings
                // object; the path read below then throws, and the outer catch reports it through
                // error.
                ManagementObject settingData = GetVirtualSystemSettingData(vmName, scope);
                ManagementObject[] settings = new ManagementObject[1];
                settings[0] = settingData;
                ManagementBaseObject inParams = managementService.GetMethodParameters(flkeo.yyywr(1645));
                // One path string per settings object; with a single setting this is a one-element
                // array.
                string[] settingPaths = new string[settings.Length];
                for (int i = 0; i < settingPaths.Length; i++)
                {
                    settingPaths[i] = settings[i].Path.Path;
                }
                // Fills 200 slots where slot i holds i, except slots 5, 6 and 7, which stay 0; so
                // 0 appears four times and 5 to 7 are never requested. The ushort cast is widened
                // back to uint with no change for 0 to 199.
                uint[] requestedInformation = new uint[200];
                for (int i = 0; i < 200; i++)
                {
                    if (i != 5 && i != 6 && i != 7)
                    {
                        requestedInformation[i] = (ushort)i;
                    }
                }
                inParams[flkeo.yyywr(1659)] = settingPaths;
                inParams[flkeo.yyywr(1551)] = requestedInformation;
                ManagementBaseObject outParams = managementService.InvokeMethod(flkeo.yyywr(1645), inParams, null);
                VM_SummaryInformation summary = new VM_SummaryInformation();
                summary.MachineName = vmName;
                // The return value is cast to uint and only 0 is treated as success; any other
                // value writes a console message and leaves the summary with just its name.
                if ((uint)outParams[flkeo.yyywr(1575)] == 0)
                {
                    ManagementBaseObject[] summaryObjects = (ManagementBaseObject[])outParams[flkeo.yyywr(1579)];
                    // Each summary object's properties are matched by name to one field and values
                    // are read again through the indexer; unknown names are ignored, and with
                    // several summary objects later values overwrite earlier ones.
                    foreach (ManagementBaseObject summaryObject in summaryObjects)
                    {
                        foreach (PropertyData property in summaryObject.Properties)
                        {
                            string propertyName = property.Name;
                            if (propertyName == null)
                            {
                                continue;
                            }
                            if (propertyName == flkeo.yyywr(1986))
                            {
                                // No try block here: a null value becomes "" and Convert.ToInt64
                                // throws FormatException, which reaches the outer catch and
                                // discards the whole summary. The same holds for the sub type,
                                // power-managed, memory and enabled-state branches.
                                summary.NodeHealthState = Convert.ToInt64(summaryObject[flkeo.yyywr(1986)]?.ToString() ?? "");
                            }
                            else if (propertyName == flkeo.yyywr(1751))
                            {
                                // ParseDmtfDateTime is called even for a null value, so the stored
                                // value is DateTime.MinValue rather than null.
                                DateTime? timeOfLastStateChange = new DateTime?(ParseDmtfDateTime(summaryObject[flkeo.yyywr(1751)]));
                                summary.NodeTimeOfLastStateChange = timeOfLastStateChange;
                            }
                            else if (propertyName == flkeo.yyywr(1097))
                            {
                                summary.NodeStatusString = summaryObject[flkeo.yyywr(1097)]?.ToString() ?? "";
                            }
                            else if (propertyName == flkeo.yyywr(1061))
                            {
                                string subType = GetSubTypeText(Convert.ToInt32(summaryObject[flkeo.yyywr(1061)]?.ToString() ?? ""));
                                summary.NodeVirtualMachineSubType = subType;
                            }
                            else if (propertyName == flkeo.yyywr(1267))
                            {
                                // Reads the memory property itself instead of relying on the
                                // memory branch, so the result does not depend on property order.
                                // The buffer is read as Int64 here, Int32 in the CIM reader;
                                // failures leave 0.
                                long percentUsed = 0;
                                try
                                {
                                    long memory = Convert.ToInt64(summaryObject[flkeo.yyywr(1954)]?.ToString() ?? "");
                                    long availableBuffer = Convert.ToInt64(summaryObject[flkeo.yyywr(1267)]?.ToString() ?? "");
                                    if (availableBuffer != Int32.MaxValue)
                                    {
                                        percentUsed = memory * (100 - availableBuffer) / 100;
                                    }
                                }
                                catch
                                {
                                }
                                summary.NodePercentUsed = percentUsed;
                            }
                            else if (propertyName == flkeo.yyywr(1171))
                            {
                                bool powerManaged = Convert.ToBoolean(summaryObject[flkeo.yyywr(1171)]?.ToString() ?? "");
                                summary.NodePowerManaged = powerManaged;
                            }
                            else if (propertyName == flkeo.yyywr(1954))
                            {
                                long memory = Convert.ToInt64(summaryObject[flkeo.yyywr(1954)]?.ToString() ?? "");
                                summary.NodeMemory = memory;
                            }
                            else if (propertyName == flkeo.yyywr(1213))
                            {
                                string instanceId = summaryObject[flkeo.yyywr(1213)]?.ToString() ?? "";
                                instanceId = instanceId.Replace(flkeo.yyywr(1530), flkeo.yyywr(1415));
                                summary.NodeInstanceID = instanceId;
                            }
                            else if (propertyName == flkeo.yyywr(1295))
                            {
                                ushort enabledState = Convert.ToUInt16(summaryObject[flkeo.yyywr(1295)]?.ToString() ?? "");
                                summary.NodeEnabledState = enabledState;
                            }
                            else if (propertyName == flkeo.yyywr(1124))
                            {
                                // A null value stays null; a value of another type throws
                                // InvalidCastException into the outer catch.
                                ushort[] requestedState = (ushort[])summaryObject[flkeo.yyywr(1124)];
                                summary.NodeRequestedState = requestedState;
                            }
                            else if (propertyName == flkeo.yyywr(2046))
                            {
                                summary.NodeOtherEnabledState = summaryObject[flkeo.yyywr(2046)]?.ToString() ?? "";
                            }
                        }
                    }
                }
                else
                {
                    Console.WriteLine(flkeo.yyywr(1408));
                }
                inParams.Dispose();
                outParams.Dispose();
                // Added only after the property loop completes, so a failure anywhere above leaves
                // the list empty.
                summaries.Add(summary);
            }
            catch (Exception ex)
            {
                error = $"{flkeo.yyywr(1470)}{ex}";
            }

            return summaries;
        }



        /// <summary>
        /// WMI counterpart of GetSummaryInformationCim, with the same optional name filter and
        /// per-field fallbacks; GetSummaryInformation does not call it. Timestamps go through
        /// ParseDmtfDateTime and the instance id is kept as read, without the replacement the CIM
        /// reader applies.
        /// </summary>
        public static List<VM_SummaryInformation> QuerySummaryInformationWmi(HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, String vmName, out string error)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }

            error = "";
            string queryText = SummaryQuery;
            List<VM_SummaryInformation> summaries = new List<VM_SummaryInformation>();
            try
            {
                if (!string.IsNullOrWhiteSpace(vmName))
                {
                    // Same escaping as the CIM reader, but the text placed around the escaped name
                    // comes from different constants.
                    queryText = queryText + flkeo.yyywr(616) + EscapeWqlValue(vmName) + flkeo.yyywr(526);
                }
                var scope = Main.GetWMIScope(request, hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);
                var query = new System.Management.ObjectQuery(queryText);
                using (var searcher = Main.GetWMIEnumerator(request, hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, scope, query))
                {
                    using (var results = searcher.Get())
                    {
                        foreach (System.Management.ManagementObject item in results)
                        {
                            string machineName = "";
                            try
                            {
                                string rawName = item[flkeo.yyywr(520)] == null ? string.Empty : item[flkeo.yyywr(520)].ToString().Trim();
                                rawName = rawName.Replace(flkeo.yyywr(541), "");
                                machineName = rawName.Split('\\')[0];

                            }
                            catch
                            {

                            }
                            DateTime? timeOfLastStateChange = null;
                            try
                            {
                                DateTime? value;
                                if (item[flkeo.yyywr(550)] != null)
                                {
                                    // A null property gives null; a non-string or wrong-length
                                    // value gives DateTime.MinValue, and malformed digits throw
                                    // into the catch, leaving null.
                                    value = new DateTime?(ParseDmtfDateTime(item[flkeo.yyywr(550)]));
                                }
                                else
                                {
                                    value = default(DateTime?);
                                }
                                timeOfLastStateChange = value;

                            }
                            catch
                            {
                            }
                            string otherEnabledState = "";
                            try
                            {
                                otherEnabledState = item[flkeo.yyywr(565)] == null ? string.Empty : item[flkeo.yyywr(565)].ToString().Trim();

                            }
                            catch
                            {
                            }
                            string statusString = "";
                            try
                            {
                                statusString = item[flkeo.yyywr(573)] == null ? string.Empty : item[flkeo.yyywr(573)].ToString().Trim();

                            }
                            catch
                            {

                            }
                            string elementName = "";
                            try
                            {
                                elementName = item[flkeo.yyywr(712)] == null ? string.Empty : item[flkeo.yyywr(712)].ToString().Split(':')[3];

                            }
                            catch
                            {

                            }
                            string instanceId = "";
                            try
                            {
                                // Unlike both other summary readers, the identifier is stored
                                // without any substring replacement.
                                instanceId = item[flkeo.yyywr(743)]?.ToString() ?? "";

                            }
                            catch
                            {

                            }
                            UInt16 enabledState = 0;
                            try
                            {
                                enabledState = Convert.ToUInt16(item[flkeo.yyywr(749)].ToString());

                            }
                            catch
                            {

                            }
                            UInt16[] requestedState = null;
                            try
                            {
                                requestedState = ((UInt16[])item[flkeo.yyywr(755)]);

                            }
                            catch
                            {

                            }
                            string subType = "";
                            try
                            {
                                subType = GetSubTypeText(Convert.ToInt32(item[flkeo.yyywr(654)]?.ToString() ?? ""));

                            }
                            catch
                            {
                                subType = item[flkeo.yyywr(654)]?.ToString() ?? "";
                            }
                            int healthState = 0;
                            try
                            {
                                healthState = Convert.ToInt32(item[flkeo.yyywr(656)]?.ToString() ?? "");

                            }
                            catch
                            {

                            }
                            bool powerManaged = false;
                            try
                            {
                                powerManaged = Convert.ToBoolean(item[flkeo.yyywr(686)]?.ToString() ?? "");

                            }
                            catch
                            {

                            }
                            long memory = 0;
                            try
                            {
                                memory = Convert.ToInt64(item[flkeo.yyywr(845)]?.ToString() ?? "");
                            }
                            catch
                            {

                            }
                            long percentUsed = 0;
                            try
                            {
                                // Same computation as the CIM reader: int.MaxValue in the buffer
                                // means no value, otherwise memory * (100 - buffer) / 100 with
                                // integer division.
                                long availableBuffer = Convert.ToInt32(item[flkeo.yyywr(849)]?.ToString() ?? "");
                                if (availableBuffer != Int32.MaxValue)
                                {
                                    percentUsed = memory * (100 - availableBuffer) / 100;
                                }
                            }
                            catch
                            {

                            }
                            VM_SummaryInformation summary = new VM_SummaryInformation();
                            summary.MachineName = machineName;
                            summary.NodeTimeOfLastStateChange = timeOfLastStateChange;
                            summary.NodeOtherEnabledState = otherEnabledState;
                            summary.NodeStatusString = statusString;
                            summary.NodeElementName = elementName;
                            summary.NodeInstanceID = instanceId;
                            summary.NodeEnabledState = enabledState;
                            summary.NodeRequestedState = requestedState;
                            summary.NodeVirtualMachineSubType = subType;
                            summary.NodePercentUsed = percentUsed;
                            summary.NodeHealthState = healthState;
                            summary.NodeMemory = memory;
                            summary.NodePowerManaged = powerManaged;
                            summaries.Add(summary);

                        }

                        // Disposal exceptions are swallowed so they cannot replace the collected
                        // summaries or set error.
                        try
                        {
                            results?.Dispose();
                        }
                        catch
                        {
                        }
                    }

                    try
                    {
                        searcher?.Dispose();
                    }
                    catch
                    {
                    }
                }


            }
            catch (Exception ex)
            {
                // The message has the same shape as in the CIM reader, but a different prefix
                // text.
                error = $"{flkeo.yyywr(865)}{ex}";


            }

            return summaries;
        }

        /// <summary>
        /// Codes 2, 6, 12 and 13 map to their own texts; every other code, including 0 and
        /// negatives, returns one shared default text rather than the number.
        /// </summary>
        static string GetSubTypeText(int subType)
        {
            switch (subType)
            {
                case 2:
                    return flkeo.yyywr(789);
                case 6:
                    return flkeo.yyywr(786);
                case 12:
                    return flkeo.yyywr(804);
                case 13:
                    return flkeo.yyywr(820);
                default:
                    return flkeo.yyywr(972);
            }
        }

        /// <summary>
        /// Same dispatch rule as the other operations. excludedMachine names one machine whose rows
        /// are dropped; blank excludes nothing.
        /// </summary>
        public static List<VM_NetworkInformation> GetNetworkInformation(HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, string excludedMachine, string provider)
        {
            if (provider == flkeo.yyywr(980) || Main.IsPowerShellAvailable())
            {
                return GetNetworkInformationWmi(hyperVData, request, excludedMachine);
            }
            else
            {
                return GetNetworkInformationCim(hyperVData, request, excludedMachine);
            }
        }

        /// <summary>
        /// One VM_NetworkInformation per row, except rows for the excluded machine and rows whose
        /// name cannot be read. Each address property is optional: missing or wrongly typed values
        /// become empty strings rather than failing the row.
        /// </summary>
        public static List<VM_NetworkInformation> GetNetworkInformationWmi(HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, string excludedMachine)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }

            List<VM_NetworkInformation> networks = new List<VM_NetworkInformation>();

            string machineName = "";
            var scope = Main.GetWMIScope(request, hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);
            var query = new System.Management.ObjectQuery(NetworkQuery);
            using (var searcher = Main.GetWMIEnumerator(request, hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, scope, query))
            {
                using (var results = searcher.Get())
                {
                    foreach (System.Management.ManagementObject item in results)
                    {
                        try
                        {
                            // One constant is removed first and the result is cut at the first
                            // backslash. The exclusion test uses string.Equals, so it is exact and
                            // case-sensitive.
                            string rawName = item[flkeo.yyywr(976)]?.ToString() ?? "";
                            string strippedName = rawName.Replace(flkeo.yyywr(997), "");
                            machineName = strippedName.Split('\\')[0];
                            if (!string.IsNullOrWhiteSpace(excludedMachine) && machineName.Equals(excludedMachine))
                            {
                                continue;
                            }

                        }
                        catch
                        {
                            // Any failure while reading the name drops the row instead of adding a
                            // network with an empty machine name.
                            continue;
                        }
                        // Multi-valued address properties are joined with this separator; a
                        // two-element array ["a","b"] becomes "a", separator, "b".
                        string separator = flkeo.yyywr(1021);
                        string cidr = "";
                        try
                        {
                            // A value that is not a string array throws InvalidCastException,
                            // caught here, so the field stays empty; a null array also leaves it
                            // empty.
                            var values = ((string[])item[flkeo.yyywr(1023)]);
                            if (values != null)
                            {
                                cidr = String.Join(separator, values);
                            }

                        }
                        catch
                        {

                        }
                        string gateway = "";
                        try
                        {
                            var values = ((string[])item[flkeo.yyywr(911)]);
                            if (values != null)
                            {
                                gateway = String.Join(separator, values);
                            }

                        }
                        catch
                        {

                        }
                        string ip = "";
                        try
                        {
                            var values = ((string[])item[flkeo.yyywr(912)]);
                            if (values != null)
                            {
                                ip = String.Join(separator, values);
                            }

                        }
                        catch
                        {

                        }
                        string subnet = "";
                        try
                        {
                            var values = ((string[])item[flkeo.yyywr(932)]);
                            if (values != null)
                            {
                                subnet = String.Join(separator, values);
                            }

                        }
                        catch
                        {

                        }
                        bool active = false;
                        try
                        {
                            // A null property becomes "", which Convert.ToBoolean rejects, so the
                            // row is reported as not active.
                            active = Convert.ToBoolean(item[flkeo.yyywr(940)]?.ToString() ?? "");

                        }
                        catch
                        {

                        }
                        VM_NetworkInformation network = new VM_NetworkInformation();
                        network.NetworkCIDR = cidr;
                        network.NetActiveState = active;
                        network.NetworkDefaultGateway = gateway;
                        network.NetworkMachineName = machineName;
                        network.NetworkIp = ip;
                        network.NetworkSubnet = subnet;

                        networks.Add(network);

                    }

                    try
                    {
                        results?.Dispose();
                    }
                    catch
                    {
                    }
                }

                try
                {
                    searcher?.Dispose();
                }
                catch
                {
                }

                // Returned from inside the using block, after the explicit disposals above.
                return networks;
            }
        }

        /// <summary>
        /// CIM counterpart of the WMI network reader with the same per-row rules, but no platform
        /// check; every property name and the separator come from their own constants.
        /// </summary>
        public static List<VM_NetworkInformation> GetNetworkInformationCim(HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, string excludedMachine)
        {
            List<VM_NetworkInformation> networks = new List<VM_NetworkInformation>();

            string machineName = "";

            string namespaceName = Main.GetCimNamespace(hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, request.sComputer);
            CimSession session = DeployAPI.GetCIMSession(request);
            IEnumerable<CimInstance> instances = DeployAPI.EnumCimInstances(session, namespaceName, NetworkQuery);
            using (IEnumerator<CimInstance> enumerator = instances.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    CimInstance instance = enumerator.Current;
                    try
                    {
                        string rawName = instance.CimInstanceProperties[flkeo.yyywr(944)].Value?.ToString() ?? "";
                        string strippedName = rawName.Replace(flkeo.yyywr(69), "");
                        machineName = strippedName.Split('\\')[0];
                        if (!string.IsNullOrWhiteSpace(excludedMachine) && machineName.Equals(excludedMachine))
                        {
                            continue;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                    // The separator comes from a constant distinct from the WMI reader's, so the
                    // joined text may differ between the two paths.
                    string separator = flkeo.yyywr(93);
                    string cidr = "";
                    try
                    {
                        var values = ((string[])instance.CimInstanceProperties[flkeo.yyywr(95)].Value);
                        if (values != null)
                        {
                            cidr = String.Join(separator, values);
                        }

                    }
                    catch
                    {

                    }

                    string gateway = "";
                    try
                    {
                        var values = ((string[])instance.CimInstanceProperties[flkeo.yyywr(111)].Value);
                        if (values != null)
                        {
                            gateway = String.Join(separator, values);
                        }

                    }
                    catch
                    {

                    }
                    string ip = "";
                    try
                    {
                        var values = ((string[])instance.CimInstanceProperties[flkeo.yyywr(112)].Value);
                        if (values != null)
                        {
                            ip = String.Join(separator, values);
                        }

                    }
                    catch
                    {

                    }
                    string subnet = "";
                    try
                    {
                        var values = ((string[])instance.CimInstanceProperties[flkeo.yyywr(4)].Value);
                        if (values != null)
                        {
                            subnet = String.Join(separator, values);
                        }

                    }
                    catch
                    {

                    }
                    bool active = false;
                    try
                    {
                        active = Convert.ToBoolean(instance.CimInstanceProperties[flkeo.yyywr(12)].Value?.ToString() ?? "");

                    }
                    catch
                    {

                    }
                    VM_NetworkInformation network = new VM_NetworkInformation();
                    network.NetworkCIDR = cidr;
                    network.NetActiveState = active;
                    network.NetworkDefaultGateway = gateway;
                    network.NetworkMachineName = machineName;
                    network.NetworkIp = ip;
                    network.NetworkSubnet = subnet;

                    networks.Add(network);

                }
            }

            return networks;
        }

        /// <summary>
        /// Linear search returning the first summary whose MachineName equals machineName exactly
        /// (ordinal, nulls allowed); null when none match. With duplicate names only the first is
        /// ever updated.
        /// </summary>
        static VM_SummaryInformation FindSummary(List<VM_SummaryInformation> summaries, string machineName)
        {
            foreach (var summary in summaries)
            {
                if (string.Equals(summary.MachineName, machineName))
                {
                    return summary;
                }
            }
            return null;
        }

        /// <summary>
        /// Updates summaries already in the list; it never adds one. A machine missing from the
        /// list gets no memory or CPU data, so the list must come from a summary call made earlier.
        /// </summary>
        public static void FillMemoryInformation(string provider, HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, List<VM_SummaryInformation> summaries)
        {
            if (provider == flkeo.yyywr(16) || Main.IsPowerShellAvailable())
            {
                FillMemoryInformationWmi(hyperVData, request, summaries);
            }
            else
            {
                FillMemoryInformationCim(hyperVData, request, summaries);
            }
        }

        /// <summary>
        /// Rows are matched to summaries by name. Each field is written only after its conversion
        /// succeeds, so a failed conversion leaves the summary's earlier value in place rather than
        /// resetting it.
        /// </summary>
        public static void FillMemoryInformationWmi(HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, List<VM_SummaryInformation> summaries)
        {

            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }

            // Declared outside the loop but reassigned for every row before use, since rows
            // without a match continue before any field is written.
            VM_SummaryInformation summary = null;

            var scope = Main.GetWMIScope(request, hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);
            var query = new System.Management.ObjectQuery(flkeo.yyywr(28));
            using (var searcher = Main.GetWMIEnumerator(request, hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, scope, query))
            {
                using (var results = searcher.Get())
                {
                    foreach (System.Management.ManagementObject item in results)
                    {
                        string machineName = "";
                        try
                        {
                            string rawName = item[flkeo.yyywr(136)]?.ToString() ?? "";
                            // Here the name is cut at the first backslash before a constant is
                            // removed, the reverse of the network readers; a name equal to another
                            // constant is skipped.
                            machineName = rawName.Split('\\')[0].Replace(flkeo.yyywr(157), "");

                            if (machineName == flkeo.yyywr(166))
                            {
                                continue;
                            }

                            summary = FindSummary(summaries, machineName);
                            if (summary == null)
                            {
                                continue;
                            }

                        }
                        catch
                        {
                            continue;
                        }
                        long memoryUsage = 0;
                        try
                        {
                            // A null property becomes "", which makes Convert.ToInt64 throw; the
                            // assignment after it is then skipped and MemUsage keeps its old
                            // value.
                            memoryUsage = Convert.ToInt64(item[flkeo.yyywr(171)] == null ? string.Empty : item[flkeo.yyywr(171)].ToString().Trim());
                            summary.MemUsage = memoryUsage;
                        }
                        catch
                        {

                        }

                        bool dynamicMemory = false;
                        try
                        {
                            // A null property throws NullReferenceException here; it is caught,
                            // dynamicMemory stays false and MemoryVirtual is left unchanged.
                            dynamicMemory = Convert.ToBoolean(item[flkeo.yyywr(187)].ToString());
                            summary.MemoryVirtual = dynamicMemory;
                        }
                        catch
                        {

                        }

                        long cpuUsage = 0, cpuPercentRunning = 0;
                        try
                        {
                            cpuUsage = Convert.ToInt64(item[flkeo.yyywr(342)] == null ? string.Empty : item[flkeo.yyywr(342)].ToString().Trim());
                            summary.CPUUsageMHz = cpuUsage;

                        }
                        catch
                        {

                        }
                        try
                        {
                            cpuPercentRunning = Convert.ToInt64(item[flkeo.yyywr(346)] == null ? string.Empty : item[flkeo.yyywr(346)].ToString().Trim());
                            summary.VirtualMachineHypervisorCPUPercentRunning = cpuPercentRunning;
                        }
                        catch
                        {

                        }

                        // Dynamic memory with the flag set gives one text; otherwise the summary's
                        // AvailableMemoryBuffer decides: int.MaxValue leaves "", negative gives
                        // one text, 0 to 80 another, above 80 a third (81 and 80 fall on different
                        // sides). Without dynamic memory, IntegrationServicesPresent gives a
                        // fourth text, else "". The result is always written unless the flag
                        // conversion throws.
                        try
                        {
                            string memoryPressure = "";
                            if (dynamicMemory)
                            {
                                bool flagged = Convert.ToBoolean(item[flkeo.yyywr(352)]?.ToString() ?? "");
                                if (flagged)
                                {
                                    memoryPressure = flkeo.yyywr(369);
                                }
                                else if (summary != null)
                                {
                                    long availableBuffer = summary.AvailableMemoryBuffer;
                                    if (availableBuffer != Int32.MaxValue)
                                    {
                                        memoryPressure = availableBuffer >= 0 ? availableBuffer > 80 ? flkeo.yyywr(258) : flkeo.yyywr(262) : flkeo.yyywr(382);
                                    }
                                }
                            }
                            else if (summary != null && summary.IntegrationServicesPresent)
                            {
                                memoryPressure = flkeo.yyywr(271);
                            }
                            summary.MemoryPressure = memoryPressure;
                        }
                        catch (Exception)
                        {
                        }

                    }

                    // Disposal errors are swallowed so the updates already written to the
                    // summaries stand.
                    try
                    {
                        results?.Dispose();
                    }
                    catch
                    {
                    }
                }

                try
                {
                    searcher?.Dispose();
                }
                catch
                {
                }
            }

        }

        /// <summary>
        /// CIM counterpart of FillMemoryInformationWmi with the same matching and pressure rules.
        /// Null properties become "" before conversion, so the dynamic-memory read fails with
        /// FormatException instead of NullReferenceException, with the same outcome: false and
        /// MemoryVirtual unchanged.
        /// </summary>
        public static void FillMemoryInformationCim(HyperVData hyperVData, CytaTro.Server.DraroTec.DraroTecRequest request, List<VM_SummaryInformation> summaries)
        {

            VM_SummaryInformation summary = null;

            string namespaceName = Main.GetCimNamespace(hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, request.sComputer);
            CimSession session = DeployAPI.GetCIMSession(request);
            IEnumerable<CimInstance> instances = DeployAPI.EnumCimInstances(session, namespaceName, flkeo.yyywr(278));
            using (IEnumerator<CimInstance> enumerator = instances.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    CimInstance instance = enumerator.Current;
                    string machineName = "";
                    try
                    {
                        string rawName = instance.CimInstanceProperties[flkeo.yyywr(386)].Value == null ? string.Empty : instance.CimInstanceProperties[flkeo.yyywr(386)].Value.ToString().Trim();
                        // Cut at the first backslash, then one constant removed, then a name equal
                        // to another constant is skipped, mirroring the WMI path.
                        machineName = rawName.Split('\\')[0].Replace(flkeo.yyywr(407), "");
                        if (machineName == flkeo.yyywr(408))
                        {
                            continue;
                        }
                        summary = FindSummary(summaries, machineName);
                        if (summary == null)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                    long memoryUsage = 0;
                    try
                    {
                        memoryUsage = Convert.ToInt64(instance.CimInstanceProperties[flkeo.yyywr(429)].Value == null ? string.Empty : instance.CimInstanceProperties[flkeo.yyywr(429)].Value.ToString().Trim());
                        summary.MemUsage = memoryUsage;
                    }
                    catch
                    {

                    }
                    bool dynamicMemory = false;
                    try
                    {
                        dynamicMemory = Convert.ToBoolean(instance.CimInstanceProperties[flkeo.yyywr(445)].Value == null ? string.Empty : instance.CimInstanceProperties[flkeo.yyywr(445)].Value.ToString().Trim());
                        summary.MemoryVirtual = dynamicMemory;
                    }
                    catch
                    {

                    }
                    long cpuUsage = 0, cpuPercentRunning = 0;
                    try
                    {
                        cpuUsage = Convert.ToInt64(instance.CimInstanceProperties[flkeo.yyywr(3656)].Value == null ? string.Empty : instance.CimInstanceProperties[flkeo.yyywr(3656)].Value.ToString().Trim());
                        summary.CPUUsageMHz = cpuUsage;
                    }
                    catch
                    {
                    }
                    try
                    {
                        cpuPercentRunning = Convert.ToInt64(instance.CimInstanceProperties[flkeo.yyywr(3676)].Value == null ? string.Empty : instance.CimInstanceProperties[flkeo.yyywr(3676)].Value.ToString().Trim());
                        summary.VirtualMachineHypervisorCPUPercentRunning = cpuPercentRunning;
                    }
                    catch
                    {
                    }
                    try
                    {
                        string memoryPressure = "";
                        if (dynamicMemory)
                        {
                            bool flagged = Convert.ToBoolean(instance.CimInstanceProperties[flkeo.yyywr(3674)].Value == null ? string.Empty : instance.CimInstanceProperties[flkeo.yyywr(3674)].Value.ToString().Trim());
                            if (flagged)
                            {
                                memoryPressure = flkeo.yyywr(3691);
                            }
                            else if (summary != null)
                            {
                                long availableBuffer = summary.AvailableMemoryBuffer;
                                if (availableBuffer != Int32.MaxValue)
                                {
                                    // Thresholds match the WMI path: above 80, 0 to 80, and
                                    // negative each give their own text, with int.MaxValue leaving
                                    // the text empty.
                                    memoryPressure = availableBuffer >= 0 ? availableBuffer > 80 ? flkeo.yyywr(3588) : flkeo.yyywr(3704) : flkeo.yyywr(3696);
                                }
                            }
                        }
                        else if (summary != null && summary.IntegrationServicesPresent)
                        {
                            memoryPressure = flkeo.yyywr(3585);
                        }
                        summary.MemoryPressure = memoryPressure;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

        }

        static void ParseKeyProtectors(string[] documents, List<string> targetIds, List<string> protectors)
        {
            // Each entry of documents is parsed as its own XML document. A null array is a
            // no-op. An entry is recorded only when both the protector and the target id are
            // non-blank, which keeps targetIds and protectors the same length and index-aligned.
            if (documents != null)
            {
                for (int index = 0; index < documents.Length; index++)
                {
                    XmlDocument document = new XmlDocument();
                    // A null entry becomes "", and LoadXml throws XmlException for empty or
                    // malformed text; nothing catches it, so the loop stops while earlier entries
                    // stay in both lists.
                    document.LoadXml(documents[index] ?? "");
                    XmlNode protectorNode = document.SelectSingleNode(flkeo.yyywr(3592));
                    if (protectorNode != null)
                    {
                        string protector = "";
                        // Taken only when the node has exactly one child, and its InnerXml keeps
                        // any markup; zero or several children leave the protector blank, so the
                        // entry is skipped.
                        if (protectorNode.ChildNodes.Count == 1)
                        {
                            protector = protectorNode.ChildNodes.Item(0).InnerXml;
                        }
                        if (!String.IsNullOrWhiteSpace(protector))
                        {
                            // If the target-id node is absent, SelectSingleNode returns null and
                            // reading InnerText throws NullReferenceException out of the method.
                            string targetId = document.SelectSingleNode(flkeo.yyywr(3625)).InnerText;
                            if (!String.IsNullOrWhiteSpace(targetId))
                            {
                                targetIds.Add(targetId);
                                protectors.Add(protector);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The only instance member; it always returns an empty string.
        /// </summary>
        string GetEmptyText()
        {
            return "";
        }

        /// <summary>
        /// Codes 0 to 10 and some codes from 32768 to 32777 have texts. 9 and 32768 share one text,
        /// as do 10 and 32770. Any other code returns its decimal digits; for example 32772 returns
        /// "32772".
        /// </summary>
        static string GetEnabledStateText(ushort state)
        {
            string text = string.Empty;
            switch (state)
            {
                case 0:
                    text = flkeo.yyywr(3790);
                    break;
                case 1:
                    text = flkeo.yyywr(3798);
                    break;
                case 2:
                    text = flkeo.yyywr(3804);
                    break;
                case 3:
                    text = flkeo.yyywr(3812);
                    break;
                case 4:
                    text = flkeo.yyywr(3808);
                    break;
                case 5:
                    text = flkeo.yyywr(3830);
                    break;
                case 6:
                    text = flkeo.yyywr(3719);
                    break;
                case 7:
                    text = flkeo.yyywr(3725);
                    break;
                case 8:
                    text = flkeo.yyywr(3733);
                    break;
                case 9:
                    text = flkeo.yyywr(3740);
                    break;
                case 10:
                    text = flkeo.yyywr(3749);
                    break;
                case 32768:
                    text = flkeo.yyywr(3740);
                    break;
                case 32769:
                    text = flkeo.yyywr(3756);
                    break;
                case 32770:
                    text = flkeo.yyywr(3749);
                    break;
                case 32771:
                    text = flkeo.yyywr(3766);
                    break;
                case 32773:
                    text = flkeo.yyywr(3909);
                    break;
                case 32774:
                    text = flkeo.yyywr(3906);
                    break;
                case 32776:
                    text = flkeo.yyywr(3925);
                    break;
                case 32777:
                    text = flkeo.yyywr(3933);
                    break;
                default:
                    text = state.ToString();
                    break;
            }
            return text;
        }

        /// <summary>
        /// Only 5, 20 and 25 have texts; any other code returns its decimal digits, so 10 returns
        /// "10".
        /// </summary>
        static string GetHealthStateText(ushort state)
        {
            string text = "";
            switch (state)
            {
                case 5:
                    text = flkeo.yyywr(3940);
                    break;
                case 20:
                    text = flkeo.yyywr(3937);
                    break;
                case 25:
                    text = flkeo.yyywr(3959);
                    break;
                default:
                    text = state.ToString();
                    break;
            }
            return text;
        }

        /// <summary>
        /// An empty array returns "", while a null array throws NullReferenceException. The first
        /// element chooses a base text, and codes without a case give "". The second element's text
        /// is appended only when there are at least two elements and the first is not 2: {3, 32770}
        /// yields both texts, {2, 32770} only the first, {4} gives "".
        /// </summary>
        static string GetOperationalStatusText(ushort[] statuses)
        {
            string text = string.Empty;
            if (statuses.Length == 0)
            {
                return text;
            }
            UInt16 primary = statuses[0];
            switch (primary)
            {
                case 2:
                    text = flkeo.yyywr(3846);
                    break;
                case 3:
                    text = flkeo.yyywr(3843);
                    break;
                case 5:
                    text = flkeo.yyywr(3850);
                    break;
                case 10:
                    text = flkeo.yyywr(3879);
                    break;
                case 11:
                    text = flkeo.yyywr(3887);
                    break;
                case 15:
                    text = flkeo.yyywr(3888);
                    break;
            }
            if (statuses.Length == 1 || statuses[0] == 2)
            {
                return text;
            }

            switch (statuses[1])
            {
                case 32768:
                    text = text + flkeo.yyywr(3896);
                    break;
                case 32769:
                    text = text + flkeo.yyywr(4055);
                    break;
                case 32770:
                    text = text + flkeo.yyywr(4066);
                    break;
                case 32771:
                    text = text + flkeo.yyywr(4089);
                    break;
                case 32772:
                    text = text + flkeo.yyywr(3989);
                    break;
                case 32773:
                    text = text + flkeo.yyywr(4004);
                    break;
                case 32774:
                    text = text + flkeo.yyywr(4027);
                    break;
            }
            return text;
        }

        /// <summary>
        /// A null or non-DateTime value gives DateTime.MinValue. A DateTime is passed through
        /// ToUniversalTime, which treats an Unspecified kind as local time.
        /// </summary>
        static DateTime ToUniversalDateTime(object value)
        {
            if (value == null)
            {
                return DateTime.MinValue;
            }
            DateTime? date = value as DateTime?;
            if (!date.HasValue)
            {
                return DateTime.MinValue;
            }
            DateTime result = date.Value;
            return result.ToUniversalTime();
        }

        /// <summary>
        /// This accepts only 25-character strings, which is the DMTF datetime length. Null, empty
        /// or other lengths give DateTime.MinValue. Fields are read at fixed offsets: year 0-3,
        /// month 4-5, day 6-7, hour 8-9, minute 10-11, second 12-13 and milliseconds 15-17. Each
        /// field falls back to a default, which is the current year or 1 or 0, when its text
        /// equals the compared constant. The assembled value is treated as local time and converted
        /// to UTC, and the offset part of the string is not read.
        /// </summary>
        static DateTime ParseDmtfDateTime(object value)
        {
            int year, month, day, hour, minute, second, millisecond;
            DateTime result;
            // The current time is read before the null checks because its year is the default when
            // the year field equals the compared constant.
            DateTime now = DateTime.Now;
            year = now.Year;
            month = 1;
            day = 1;
            hour = 0;
            minute = 0;
            second = 0;
            millisecond = 0;
            if (value == null)
            {
                return DateTime.MinValue;
            }
            string text = value as string;
            if (string.Empty == text || text == null)
            {
                return DateTime.MinValue;
            }
            if (text.Length != 25)
            {
                return DateTime.MinValue;
            }
            string part = text.Substring(0, 4);
            // Each field is parsed only when its text differs from the compared constant,
            // otherwise its default is kept. Non-digit text makes Convert.ToInt32 throw
            // FormatException, which this method does not catch.
            if (!flkeo.yyywr(3166).Equals(part))
            {
                year = Convert.ToInt32(part);
            }
            part = text.Substring(4, 2);
            if (!flkeo.yyywr(3173).Equals(part))
            {
                month = Convert.ToInt32(part);
            }
            part = text.Substring(6, 2);
            if (!flkeo.yyywr(3173).Equals(part))
            {
                day = Convert.ToInt32(part);
            }
            part = text.Substring(8, 2);
            if (!flkeo.yyywr(3173).Equals(part))
            {
                hour = Convert.ToInt32(part);
            }
            part = text.Substring(10, 2);
            if (!flkeo.yyywr(3173).Equals(part))
            {
                minute = Convert.ToInt32(part);
            }
            part = text.Substring(12, 2);
            if (!flkeo.yyywr(3173).Equals(part))
            {
                second = Convert.ToInt32(part);
            }
            // Character 14 is never read; the milliseconds field starts at 15 and is three
            // characters long.
            part = text.Substring(15, 3);
            if (!flkeo.yyywr(3174).Equals(part))
            {
                millisecond = Convert.ToInt32(part);
            }
            // An out-of-range field, such as month 13, throws ArgumentOutOfRangeException here.
            // The new value has an Unspecified kind, so ToUniversalTime treats it as local time.
            result = new DateTime(year, month, day, hour, minute, second, millisecond);
            return result.ToUniversalTime();
        }

        static ManagementObject GetVirtualSystemSettingData(string vmName, ManagementScope scope)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }
            // The computer-system object for vmName comes from Main.GetComputerSystem in the given
            // scope.
            ManagementObject computerSystem = Main.GetComputerSystem(vmName, scope);
            // Uses the GetRelated overload taking related class, relationship class, both
            // qualifiers (null here), related role, this role, classDefinitionsOnly (false) and
            // options (null).
            ManagementObjectCollection settings = computerSystem.GetRelated(flkeo.yyywr(3170), flkeo.yyywr(3072), null, null, flkeo.yyywr(3099), flkeo.yyywr(3119), false, null);
            ManagementObject settingData = null;
            // Only the first related object is kept, and with none the method returns null, which
            // its caller must handle.
            foreach (ManagementObject setting in settings)
            {
                settingData = setting;
                break;
            }
            return settingData;

        }

        static string EscapeWqlValue(string value)
        {
            // Backslashes are doubled first so that the backslashes added for quotes are not
            // doubled again; a'b\c becomes a\'b\\c. A null value throws, so callers check for
            // blank names before calling.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }
    }
}
