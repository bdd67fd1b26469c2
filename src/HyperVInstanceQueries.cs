/*
 * Reads Hyper-V virtual machine, guest network adapter and processor data from the virtualization
 * WMI namespaces and turns it into HyperVInstanceEntry, VM_SummaryInformation and
 * VM_NetworkInformation objects. Each public operation has a dispatcher. The dispatcher takes a
 * System.Management (WMI) path when target is empty or VM.HyperVModule_RemoteAPIVer() returns
 * true, and a Microsoft.Management.Infrastructure (CIM) path otherwise. Both paths run the same
 * WQL text and mostly the same conversions. UpdateProcessorStatus changes a summary list built
 * earlier, matching processors to summaries by the summary's ElementName. Private helpers turn
 * numeric state codes into text and turn DMTF strings or DateTime values into local times.
 */
using System;
using System.Collections.Generic;
using System.Management;

#nullable disable
/// <summary>
/// Every member is static except EmptyText. The fields are read-only, so calls share no state other
/// than the hyperVData and list objects the callers pass in.
/// </summary>
internal class HyperVInstanceQueries
{
    /// <summary>
    /// Used whenever hyperVData.NamespaceVersion is anything other than V2. The CIM paths put
    /// request.Server directly after the namespace with no separator. The WMI paths pass the bare
    /// namespace to VM.GetManagementScope.
    /// </summary>
    private static readonly string LegacyNamespace = "root\\MicrosoftVirtualizationServer";
    /// <summary>
    /// Chosen only when NamespaceVersion equals V2. Each method repeats this same two-way choice.
    /// </summary>
    private static readonly string V2Namespace = "root\\virtualization";
    /// <summary>
    /// Matches computer-system instances whose Caption is either value. It has no name clause
    /// because CountInstances filters by name in code.
    /// </summary>
    private static readonly string VirtualMachineQuery = "Select * From Msvm_ComputerSystem Where Caption='Virtual Machine' or Caption = 'Computer System'";
    /// <summary>
    /// The Caption test is wrapped in parentheses so that the summary methods can append " and
    /// ElementName = '...'". The name test then applies to both Caption alternatives and not only
    /// to the second one.
    /// </summary>
    private static readonly string VirtualMachineByNameQuery = "Select * from Msvm_ComputerSystem Where ( Caption='Virtual Machine' or Caption = 'Computer System' )";
    /// <summary>
    /// Selects the guest adapter configurations of all machines. Filtering by machine name happens
    /// afterwards in code.
    /// </summary>
    private static readonly string NetworkQuery = "Select * From Msvm_GuestNetworkAdapterConfiguration";

    /// <summary>
    /// Fills hyperVData.Instances and returns a count. The two paths count differently. The WMI
    /// path ignores maxCount and request.PageNo and returns the number of entries it added. The CIM
    /// path honours both and returns skipped plus added instances.
    /// </summary>
    public static int CountInstances(
      DraroTec.ManagementEndpoint.Module.HyperV.HyperVData hyperVData,
      CytaTro.Server.DraroTec.DraroTecRequest request,
      string name,
      string target,
      int maxCount)
    {
        // A null or empty target selects WMI without calling VM.HyperVModule_RemoteAPIVer(),
        // because the || operator stops at the first true operand.
        return string.IsNullOrEmpty(target) || DraroTec.ManagementEndpoint.Module.HyperV.VM.HyperVModule_RemoteAPIVer() ? CountInstancesWmi(hyperVData, request, name, maxCount) : CountInstancesCim(hyperVData, request, name, maxCount);
    }

    public static int CountInstancesCim(
      DraroTec.ManagementEndpoint.Module.HyperV.HyperVData hyperVData,
      CytaTro.Server.DraroTec.DraroTecRequest request,
      string name,
      int maxCount)
    {
        // request.Server is appended straight onto the namespace text. For example, V2 with an
        // empty Server gives just root\virtualization.
        string nameSpace = $"{(hyperVData.NamespaceVersion == DraroTec.ManagementEndpoint.Module.HyperV.HyperVData.NamespaceVersions.V2 ? V2Namespace : LegacyNamespace)}{request.Server}";
        Microsoft.Management.Infrastructure.CimSession session = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetCimSession(request);
        // No try block surrounds the query or the loop. Any exception from the session, a parse or
        // a null property therefore reaches the caller, and entries already added stay in
        // hyperVData.Instances.
        IEnumerable<Microsoft.Management.Infrastructure.CimInstance> instances = session.QueryInstances(nameSpace, "WQL", VirtualMachineQuery);
        // matched counts the entries added in this call and enforces maxCount. count also includes
        // the instances skipped for paging, and count is what the method returns.
        int matched = 0;
        int count = 0;
        string elementNameEx = string.Empty;
        foreach (Microsoft.Management.Infrastructure.CimInstance instance in instances)
        {
            var properties = instance.CimInstanceProperties;
            // Paging skips the first PageNo instances before any filtering. Example: PageNo 2,
            // maxCount 3 and ten qualifying instances. Two are skipped (count 2), three are added
            // (count 5, matched 3), the next pass stops at the limit, and 5 is returned. Instances
            // rejected by the filters below do not advance count.
            if (request.PageNo != 0L && count < request.PageNo)
            {
                count++;
                continue;
            }
            // A maxCount of 0 means no limit. The check runs before filtering, so the loop ends as
            // soon as the limit has been reached.
            if (maxCount != 0 && matched >= maxCount)
                break;
            // A null ElementNameEx becomes empty, and any other value is lowercased. The same
            // value is later stored as HostName.
            elementNameEx = properties["ElementNameEx"].Value == null ? string.Empty : properties["ElementNameEx"].Value.ToString().ToLower();
            // Ordinal comparison of the lowercased ElementNameEx with the raw ElementName; the
            // instance is dropped when they are equal. Example: ElementName 'host01' with
            // ElementNameEx 'HOST01' is dropped, but ElementName 'Host01' is kept. A null
            // ElementName throws here.
            if (string.Equals(elementNameEx, properties["ElementName"].Value.ToString()))
                continue;
            // When a name is given, only instances whose lowercased ElementNameEx equals it,
            // ignoring case under the current culture, are kept.
            if (!string.IsNullOrEmpty(name) && !string.Equals(name.ToLower(), elementNameEx, StringComparison.CurrentCultureIgnoreCase))
                continue;
            string elementName = properties["ElementName"].Value.ToString();
            // EnabledState and Status are parsed as ushort. A null value, or a number outside 0 to
            // 65535, raises an exception that ends the whole call.
            string stateText = EnabledStateText(ushort.Parse(properties["EnabledState"].Value.ToString()));
            ushort enabledState = ushort.Parse(properties["EnabledState"].Value.ToString());
            string healthText = HealthStateText(ushort.Parse(properties["Status"].Value.ToString()));
            // The cast needs OtherEnabledState to be a ushort array or null. A null array gives an
            // empty string.
            string otherStateText = OtherEnabledStateText((ushort[])properties["OtherEnabledState"].Value);
            // The time is stored as text in the current culture's DateTime format. A missing value
            // gives an empty string rather than a date.
            string upTime = properties["TimeOfLastStateChange"].Value != null
                ? ToLocalDateTime(properties["TimeOfLastStateChange"].Value).ToString()
                : string.Empty;
            // Each optional date stays null when the property is absent. A present value that is
            // not a DateTime becomes DateTime.MinValue through ToLocalDateTime.
            DateTime? creationTime = properties["CreationDate"].Value != null ? new DateTime?(ToLocalDateTime(properties["CreationDate"].Value)) : new DateTime?();
            DateTime? expirationTime = properties["ManagementExpirationDate"].Value != null ? new DateTime?(ToLocalDateTime(properties["ManagementExpirationDate"].Value)) : new DateTime?();
            DateTime? stateExpirationDate = properties["EnabledStateExpirationDate"].Value != null ? new DateTime?(ToLocalDateTime(properties["EnabledStateExpirationDate"].Value)) : new DateTime?();
            // A missing or zero timeout stays null. The value is checked as a ulong but stored
            // through int.Parse, so a timeout above int.MaxValue throws OverflowException.
            int? requestedTimeout = properties["EnabledStateRequestedTimeout"].Value == null || ulong.Parse(properties["EnabledStateRequestedTimeout"].Value.ToString()) == 0UL
                ? new int?()
                : new int?(int.Parse(properties["EnabledStateRequestedTimeout"].Value.ToString()));
            // VMElementId receives the EnabledState text, OtherEnabledState receives the Status
            // text, and Status receives the OtherEnabledState text. Code reading
            // HyperVInstanceEntry sees them under these field names.
            hyperVData.Instances.Add(new DraroTec.ManagementEndpoint.Module.HyperV.HyperVInstanceEntry()
            {
                Name = elementName,
                VMElementId = stateText,
                EnabledState = enabledState,
                OtherEnabledState = healthText,
                Status = otherStateText,
                StateLastChangeTime = upTime,
                CreationTime = creationTime,
                ExpirationTime = expirationTime,
                EnabledStateExpirationDate = stateExpirationDate,
                EnabledStateRequestedTimeout = requestedTimeout,
                HostName = elementNameEx
            });
            // count advances together with matched, so after paging the count < PageNo test stays
            // false for the rest of the loop.
            matched++;
            count++;
        }
        return count;
    }

    /// <summary>
    /// WMI form of the count. It walks every result of VirtualMachineQuery with the same filters as
    /// the CIM form, but with no paging and no maximum. Its dates are parsed from DMTF strings. It
    /// returns how many entries it appended to hyperVData.Instances.
    /// </summary>
    public static int CountInstancesWmi(
      DraroTec.ManagementEndpoint.Module.HyperV.HyperVData hyperVData,
      CytaTro.Server.DraroTec.DraroTecRequest request,
      string name,
      int maxCount)
    {
        // The elevation check throws a plain Exception before any query is made. Callers see an
        // exception, not an empty result.
        if (!DraroTec.ManagementEndpoint.Module.HyperV.VM.IsElevated.CheckIsElevated())
            throw new Exception("Access Denied. This module must be run with elevated priviledges");
        int matched = 0;
        string nameSpace = hyperVData.NamespaceVersion == DraroTec.ManagementEndpoint.Module.HyperV.HyperVData.NamespaceVersions.V2 ? V2Namespace : LegacyNamespace;
        ManagementScope managementScope = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetManagementScope(request, nameSpace);
        ObjectQuery objectQuery = new ObjectQuery(VirtualMachineQuery);
        // The using blocks dispose the searcher and the result collection even when a conversion
        // throws in the middle of the loop.
        using (ManagementObjectSearcher managementObjectSearcher = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetManagementObjectSearcher(request, nameSpace, managementScope, objectQuery))
        {
            using (ManagementObjectCollection results = managementObjectSearcher.Get())
            {
                string elementNameEx = string.Empty;
                foreach (ManagementObject managementObject in results)
                {
                    // Same rule as the CIM form: a null ElementNameEx becomes empty, otherwise the
                    // value is lowercased. Instances whose lowercased ElementNameEx equals the raw
                    // ElementName are skipped.
                    elementNameEx = managementObject["ElementNameEx"] == null ? string.Empty : managementObject["ElementNameEx"].ToString().ToLower();
                    if (string.Equals(elementNameEx, managementObject["ElementName"].ToString()))
                        continue;
                    // The name filter lowercases and trims both sides and compares ordinally. For
                    // example, ' Host01 ' matches an ElementNameEx of 'host01'. Unlike the CIM
                    // form, this comparison is not culture-aware.
                    if (!string.IsNullOrEmpty(name) && name.ToLower().Trim() != elementNameEx.Trim())
                        continue;
                    string elementName = managementObject["ElementName"].ToString();
                    string stateText = EnabledStateText(ushort.Parse(managementObject["EnabledState"].ToString()));
                    ushort enabledState = ushort.Parse(managementObject["EnabledState"].ToString());
                    string healthText = HealthStateText(ushort.Parse(managementObject["Status"].ToString()));
                    string otherStateText = OtherEnabledStateText((ushort[])managementObject["OtherEnabledState"]);
                    // WMI returns these dates as DMTF strings, which is why ParseDmtfDateTime is
                    // used here instead of ToLocalDateTime.
                    string upTime = managementObject["TimeOfLastStateChange"] != null
                        ? ParseDmtfDateTime(managementObject["TimeOfLastStateChange"]).ToString()
                        : string.Empty;
                    DateTime? creationTime = managementObject["CreationDate"] != null ? new DateTime?(ParseDmtfDateTime(managementObject["CreationDate"])) : new DateTime?();
                    DateTime? expirationTime = managementObject["ManagementExpirationDate"] != null ? new DateTime?(ParseDmtfDateTime(managementObject["ManagementExpirationDate"])) : new DateTime?();
                    DateTime? stateExpirationDate = managementObject["EnabledStateExpirationDate"] != null ? new DateTime?(ParseDmtfDateTime(managementObject["EnabledStateExpirationDate"])) : new DateTime?();
                    // Same rule as the CIM form: 0 or a missing value gives null, and values above
                    // int.MaxValue throw.
                    int? requestedTimeout = managementObject["EnabledStateRequestedTimeout"] != null && ulong.Parse(managementObject["EnabledStateRequestedTimeout"].ToString()) != 0UL
                        ? new int?(int.Parse(managementObject["EnabledStateRequestedTimeout"].ToString()))
                        : new int?();
                    hyperVData.Instances.Add(new DraroTec.ManagementEndpoint.Module.HyperV.HyperVInstanceEntry()
                    {
                        Name = elementName,
                        VMElementId = stateText,
                        EnabledState = enabledState,
                        OtherEnabledState = healthText,
                        Status = otherStateText,
                        StateLastChangeTime = upTime,
                        CreationTime = creationTime,
                        ExpirationTime = expirationTime,
                        EnabledStateExpirationDate = stateExpirationDate,
                        EnabledStateRequestedTimeout = requestedTimeout,
                        HostName = elementNameEx
                    });
                    ++matched;
                }
            }
        }
        // Only entries added in this call are counted; entries already in hyperVData.Instances are
        // not.
        return matched;
    }

    /// <summary>
    /// Dispatcher for summaries. The WMI branch goes to GetSummaryInformationWmi, which asks the
    /// management service about the single machine named by name. The CIM branch lists every
    /// matching Msvm_ComputerSystem instance. error is set to an empty string on success, and to
    /// the exception text when the called method catches a failure.
    /// </summary>
    public static List<DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation> GetSummaries(
      string target,
      DraroTec.ManagementEndpoint.Module.HyperV.HyperVData hyperVData,
      CytaTro.Server.DraroTec.DraroTecRequest request,
      string name,
      out string error)
    {
        return string.IsNullOrEmpty(target) || DraroTec.ManagementEndpoint.Module.HyperV.VM.HyperVModule_RemoteAPIVer() ? GetSummaryInformationWmi(hyperVData, request, name, out error) : GetSummariesCim(hyperVData, request, name, out error);
    }

    /// <summary>
    /// Builds one summary per Msvm_ComputerSystem instance that passes the Caption filter,
    /// optionally narrowed by a name clause. It has no elevation check. A failure inside the try
    /// sets error, and the summaries built before the failure are still returned.
    /// </summary>
    public static List<DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation> GetSummariesCim(
      DraroTec.ManagementEndpoint.Module.HyperV.HyperVData hyperVData,
      CytaTro.Server.DraroTec.DraroTecRequest request,
      string name,
      out string error)
    {
        // error starts empty so callers can test it for success.
        error = "";
        string queryString = VirtualMachineByNameQuery;
        List<DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation> summaries = new List<DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation>();
        try
        {
            // EscapeWql escapes quotes and backslashes in the name before the name is spliced into
            // the WQL text.
            if (!string.IsNullOrEmpty(name))
                queryString = queryString + " and ElementName = '" + EscapeWql(name) + "'";
            string nameSpace = $"{(hyperVData.NamespaceVersion == DraroTec.ManagementEndpoint.Module.HyperV.HyperVData.NamespaceVersions.V2 ? V2Namespace : LegacyNamespace)}{request.Server}";
            Microsoft.Management.Infrastructure.CimSession session = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetCimSession(request);
            foreach (Microsoft.Management.Infrastructure.CimInstance instance in session.QueryInstances(nameSpace, "WQL", queryString))
            {
                var properties = instance.CimInstanceProperties;
                string hostname = "";
                try
                {
                    // HostName comes from Name: lowercased, every dot removed, then the part
                    // before the first backslash. Example: 'Srv.Lab\Vm1' becomes 'srvlab'.
                    string text = properties["Name"].Value == null ? string.Empty : properties["Name"].Value.ToString().ToLower();
                    text = text.Replace(".", "");
                    hostname = text.Split('\\')[0];
                }
                catch
                {
                }
                // Each property below is read in its own try block. A missing or malformed
                // property leaves only its own field at the default, and the rest of the summary
                // is still built.
                DateTime? stateLastChangeTime = new DateTime?();
                try
                {
                    stateLastChangeTime = properties["TimeOfLastStateChange"].Value != null ? new DateTime?(ToLocalDateTime(properties["TimeOfLastStateChange"].Value)) : new DateTime?();
                }
                catch
                {
                }
                string elementname = "";
                try
                {
                    // Name of the summary holds the lowercased ElementName, or empty when it is
                    // null.
                    elementname = properties["ElementName"].Value == null ? string.Empty : properties["ElementName"].Value.ToString().ToLower();
                }
                catch
                {
                }
                string systemName = "";
                try
                {
                    // The summary's ElementName receives the lowercased Name. FindSummary later
                    // matches processor names against this field.
                    systemName = properties["Name"].Value == null ? string.Empty : properties["Name"].Value.ToString().ToLower();
                }
                catch
                {
                }
                string uuid = "";
                try
                {
                    // UUID is the fourth colon-separated part of Name, with case kept. A Name with
                    // fewer than four parts throws inside the try and leaves UUID empty. Example:
                    // 'a:b:c:d' gives 'd'.
                    uuid = properties["Name"].Value == null ? string.Empty : properties["Name"].Value.ToString().Split(':')[3];
                }
                catch
                {
                }
                string state = "";
                try
                {
                    // State holds the EnabledState value as text, with underscores turned into
                    // spaces. It is not passed through EnabledStateText.
                    string text = properties["EnabledState"].Value?.ToString() ?? "";
                    state = text.Replace("_", " ");
                }
                catch
                {
                }
                ushort statenumber = 0;
                try
                {
                    // StateNumber stays 0 if EnabledState is missing or is not a valid ushort.
                    statenumber = ushort.Parse(properties["EnabledState"].Value.ToString());
                }
                catch
                {
                }
                ushort[] otherEnabledState = null;
                try
                {
                    // The cast accepts only a ushort array or null. Any other type leaves the
                    // field null.
                    otherEnabledState = (ushort[])properties["OtherEnabledState"].Value;
                }
                catch
                {
                }
                string statusex = "";
                try
                {
                    // Status is parsed as an integer and mapped through HeartbeatText. If it is
                    // not a number, the catch stores the raw Status text instead.
                    string text = properties["Status"].Value?.ToString() ?? "";
                    statusex = HeartbeatText(int.Parse(text));
                }
                catch
                {
                    statusex = properties["Status"].Value?.ToString() ?? "";
                }
                int healthstate = 0;
                try
                {
                    // A missing HealthState becomes an empty string, which int.Parse rejects, so
                    // the value stays 0.
                    healthstate = int.Parse(properties["HealthState"].Value?.ToString() ?? "");
                }
                catch
                {
                }
                bool integratedservicesenabled = false;
                try
                {
                    // bool.Parse accepts only 'True' or 'False', in any case, with surrounding
                    // spaces allowed. Anything else leaves the flag false.
                    integratedservicesenabled = bool.Parse(properties["AllowIntegrationOnline"].Value?.ToString() ?? "");
                }
                catch
                {
                }
                long memorytotal = 0L;
                try
                {
                    // The total memory figure is read from the MemoryAvailable property.
                    memorytotal = long.Parse(properties["MemoryAvailable"].Value?.ToString() ?? "");
                }
                catch
                {
                }
                long memoryAvailable = 0L;
                try
                {
                    // MemoryUsage is used as a percentage in use, and int.MaxValue leaves
                    // memoryAvailable at 0. Example: total 4096 with usage 25 gives 4096 * 75 /
                    // 100 = 3072; the division truncates toward zero. A MemoryUsage that is
                    // missing or outside int range also leaves 0.
                    long memoryUsage = int.Parse(properties["MemoryUsage"].Value?.ToString() ?? "");
                    if (memoryUsage != int.MaxValue)
                        memoryAvailable = memorytotal * (100L - memoryUsage) / 100L;
                }
                catch
                {
                }
                // ElementName receives the lowercased Name and Name receives the lowercased
                // ElementName, as read above.
                DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation summary = new DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation()
                {
                    HostName = hostname,
                    StateLastChangeTime = stateLastChangeTime,
                    Name = elementname,
                    ElementName = systemName,
                    UUID = uuid,
                    State = state,
                    StateNumber = statenumber,
                    OtherEnabledEnabled = otherEnabledState,
                    Status = statusex,
                    GetMemoryAvailable = memoryAvailable,
                    GetHealthState = healthstate,
                    GetMemoryTotal = memorytotal,
                    GetIntergratedServicesEnabled = integratedservicesenabled
                };
                summaries.Add(summary);
            }
        }
        catch (Exception ex)
        {
            // The message embeds ex.ToString(), so it carries the exception type, the message and
            // the stack trace.
            error = $"error querying Hyper-V instances: {ex}";
        }
        return summaries;
    }

    /// <summary>
    /// Calls Msvm_VirtualSystemManagementService.GetSummaryInformation for the setting data of the
    /// one machine found by name. Every returned property is folded into a single
    /// VM_SummaryInformation whose HostName is name. The list holds that one summary, or nothing if
    /// any step in the try throws.
    /// </summary>
    public static List<DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation> GetSummaryInformationWmi(
      DraroTec.ManagementEndpoint.Module.HyperV.HyperVData hyperVData,
      CytaTro.Server.DraroTec.DraroTecRequest request,
      string name,
      out string error)
    {
        // Elevation is checked outside the try, so a failed check throws instead of being reported
        // through error.
        if (!DraroTec.ManagementEndpoint.Module.HyperV.VM.IsElevated.CheckIsElevated())
            throw new Exception("Access Denied. This module must be run with elevated priviledges");
        error = "";
        List<DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation> summaries = new List<DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation>();
        try
        {
            // The scope comes from the bare namespace; request.Server is not appended here.
            ManagementScope managementScope = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetManagementScope(request, hyperVData.NamespaceVersion == DraroTec.ManagementEndpoint.Module.HyperV.HyperVData.NamespaceVersions.V2 ? V2Namespace : LegacyNamespace);
            ManagementObject managementService = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetServiceObject(managementScope, "Msvm_VirtualSystemManagementService");
            // GetVirtualSystemSettingData returns null when no setting data is related. The Path
            // read below then throws, and the method returns an empty list with error set.
            ManagementObject settingData = GetVirtualSystemSettingData(name, managementScope);
            ManagementObject[] settings = new ManagementObject[1];
            settings[0] = settingData;
            // GetMethodParameters returns an empty parameter object for the service method, which
            // is filled in below.
            ManagementBaseObject inParams = managementService.GetMethodParameters("GetSummaryInformation");
            string[] settingPaths = new string[settings.Length];
            for (int index = 0; index < settingPaths.Length; ++index)
                settingPaths[index] = settings[index].Path.Path;
            // Requests information kinds 0 through 199 except 5, 6 and 7, whose slots keep the
            // default 0. The array therefore holds 0 four times and every other index once.
            uint[] requestedInformation = new uint[200];
            for (int index = 0; index < 200; ++index)
            {
                if (index != 5 && index != 6 && index != 7)
                    requestedInformation[index] = (uint)index;
            }
            // SettingData takes the object paths, not the objects themselves.
            inParams.SetPropertyValue("SettingData", settingPaths);
            inParams.SetPropertyValue("RequestedInformation", requestedInformation);
            // The third argument passes no invoke options.
            ManagementBaseObject outParams = managementService.InvokeMethod("GetSummaryInformation", inParams, null);
            DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation summary = new DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation();
            // HostName is the requested name as given, not a value read back from the host.
            summary.HostName = name;
            // Only a ReturnValue of 0 is read. Any other value is written to the console, and the
            // summary is still added with only HostName set.
            if ((uint)outParams["ReturnValue"] == 0U)
            {
                // If several SummaryInformation objects come back, later ones overwrite fields set
                // by earlier ones.
                foreach (ManagementBaseObject information in (ManagementBaseObject[])outParams["SummaryInformation"])
                {
                    // Properties are matched by name. A parse failure in any case below except
                    // MemoryAvailable throws to the outer catch, which leaves the list empty. For
                    // example, a null HealthState becomes an empty string, and long.Parse rejects
                    // it.
                    foreach (PropertyData property in information.Properties)
                    {
                        switch (property.Name)
                        {
                            case "HealthState":
                                summary.GetHealthState = long.Parse(information["HealthState"]?.ToString() ?? "");
                                break;
                            case "CreationTime":
                                // CreationTime is stored in StateLastChangeTime.
                                summary.StateLastChangeTime = ParseDmtfDateTime(information["CreationTime"]);
                                break;
                            case "GuestOperatingSystem":
                                // ElementName receives GuestOperatingSystem here. In the
                                // query-based methods it holds the lowercased Name instead.
                                summary.ElementName = information["GuestOperatingSystem"]?.ToString() ?? "";
                                break;
                            case "Heartbeat":
                                // Heartbeat goes through the same HeartbeatText mapping that the
                                // query-based methods apply to Status.
                                summary.Status = HeartbeatText(int.Parse(information["Heartbeat"]?.ToString() ?? ""));
                                break;
                            case "MemoryAvailable":
                                // Takes MemoryUsage as the amount and MemoryAvailable as a
                                // percentage. Example: MemoryUsage 2048 with MemoryAvailable 50
                                // gives 2048 * 50 / 100 = 1024. A percentage of int.MaxValue, or a
                                // parse failure, leaves only this field at 0.
                                long memoryAvailable = 0L;
                                try
                                {
                                    long memoryUsage = long.Parse(information["MemoryUsage"]?.ToString() ?? "");
                                    long availablePercentage = long.Parse(information["MemoryAvailable"]?.ToString() ?? "");
                                    if (availablePercentage != int.MaxValue)
                                        memoryAvailable = memoryUsage * (100L - availablePercentage) / 100L;
                                }
                                catch
                                {
                                }
                                summary.GetMemoryAvailable = memoryAvailable;
                                break;
                            case "AllowIntegrationOnline":
                                summary.GetIntergratedServicesEnabled = bool.Parse(information["AllowIntegrationOnline"]?.ToString() ?? "");
                                break;
                            case "MemoryUsage":
                                // GetMemoryTotal is set from MemoryUsage.
                                summary.GetMemoryTotal = long.Parse(information["MemoryUsage"]?.ToString() ?? "");
                                break;
                            case "State":
                                // Underscores in State are replaced by spaces, as the CIM summary
                                // form does for EnabledState.
                                summary.State = (information["State"]?.ToString() ?? "").Replace("_", " ");
                                break;
                            case "EnabledState":
                                summary.StateNumber = ushort.Parse(information["EnabledState"]?.ToString() ?? "");
                                break;
                            case "OtherEnabledState":
                                summary.OtherEnabledEnabled = (ushort[])information["OtherEnabledState"];
                                break;
                            case "ElementName":
                                // Name keeps ElementName's original case here, unlike the
                                // lowercased Name in the query-based forms.
                                summary.Name = information["ElementName"]?.ToString() ?? "";
                                break;
                        }
                    }
                }
            }
            else
                Console.WriteLine("error querying Hyper-V instances: return value not 0");
            // These objects are disposed only when nothing before this point threw.
            inParams.Dispose();
            outParams.Dispose();
            summaries.Add(summary);
        }
        catch (Exception ex)
        {
            // The catch records the failure in error and returns an empty list, because the Add
            // above did not run.
            error = $"error querying Hyper-V instances aggregated: {ex}";
        }
        return summaries;
    }

    /// <summary>
    /// Query-based WMI counterpart of GetSummariesCim. It requires elevation, lists the machines
    /// matching VirtualMachineByNameQuery plus a name clause when a name is given, and builds one
    /// summary per result with the same per-field try blocks. GetSummaries sends its WMI branch to
    /// GetSummaryInformationWmi, not to this method.
    /// </summary>
    public static List<DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation> GetSummariesWmi(
      DraroTec.ManagementEndpoint.Module.HyperV.HyperVData hyperVData,
      CytaTro.Server.DraroTec.DraroTecRequest request,
      string name,
      out string error)
    {
        if (!DraroTec.ManagementEndpoint.Module.HyperV.VM.IsElevated.CheckIsElevated())
            throw new Exception("Access Denied. This module must be run with elevated priviledges");
        error = "";
        string queryString = VirtualMachineByNameQuery;
        List<DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation> summaries = new List<DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation>();
        try
        {
            if (!string.IsNullOrEmpty(name))
                queryString = queryString + " and ElementName = '" + EscapeWql(name) + "'";
            // The bare namespace is used, without request.Server, as in the other WMI paths.
            string nameSpace = hyperVData.NamespaceVersion == DraroTec.ManagementEndpoint.Module.HyperV.HyperVData.NamespaceVersions.V2 ? V2Namespace : LegacyNamespace;
            ManagementScope managementScope = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetManagementScope(request, nameSpace);
            ObjectQuery objectQuery = new ObjectQuery(queryString);
            using (ManagementObjectSearcher managementObjectSearcher = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetManagementObjectSearcher(request, nameSpace, managementScope, objectQuery))
            {
                using (ManagementObjectCollection results = managementObjectSearcher.Get())
                {
                    foreach (ManagementObject managementObject in results)
                    {
                        string hostname = "";
                        try
                        {
                            // Same HostName rule as the CIM form: lowercased Name with dots
                            // removed, cut at the first backslash.
                            string text = managementObject.Properties["Name"].Value == null ? string.Empty : managementObject.Properties["Name"].Value.ToString().ToLower();
                            text = text.Replace(".", "");
                            hostname = text.Split('\\')[0];
                        }
                        catch
                        {
                        }
                        DateTime? stateLastChangeTime = new DateTime?();
                        try
                        {
                            // Only a non-null value is parsed, so a missing time stays null
                            // instead of becoming DateTime.MinValue.
                            if (managementObject.Properties["TimeOfLastStateChange"].Value != null)
                                stateLastChangeTime = ParseDmtfDateTime(managementObject.Properties["TimeOfLastStateChange"].Value);
                        }
                        catch
                        {
                        }
                        string elementname = "";
                        try
                        {
                            elementname = managementObject.Properties["ElementName"].Value == null ? string.Empty : managementObject.Properties["ElementName"].Value.ToString().ToLower();
                        }
                        catch
                        {
                        }
                        string systemName = "";
                        try
                        {
                            systemName = managementObject.Properties["Name"].Value == null ? string.Empty : managementObject.Properties["Name"].Value.ToString().ToLower();
                        }
                        catch
                        {
                        }
                        string uuid = "";
                        try
                        {
                            // Fourth colon-separated part of Name. Fewer parts leave UUID empty.
                            uuid = managementObject.Properties["Name"].Value == null ? string.Empty : managementObject.Properties["Name"].Value.ToString().Split(':')[3];
                        }
                        catch
                        {
                        }
                        string state = "";
                        try
                        {
                            // State is the raw EnabledState text here, without the underscore
                            // replacement done in the CIM form.
                            state = managementObject.Properties["EnabledState"].Value?.ToString() ?? "";
                        }
                        catch
                        {
                        }
                        ushort stateNumber = 0;
                        try
                        {
                            stateNumber = ushort.Parse(managementObject.Properties["EnabledState"].Value.ToString());
                        }
                        catch
                        {
                        }
                        ushort[] otherEnabledState = null;
                        try
                        {
                            otherEnabledState = (ushort[])managementObject.Properties["OtherEnabledState"].Value;
                        }
                        catch
                        {
                        }
                        string status = "";
                        try
                        {
                            // A numeric Status is mapped through HeartbeatText. Non-numeric text
                            // is kept as it is by the catch.
                            string text = managementObject.Properties["Status"].Value?.ToString() ?? "";
                            status = HeartbeatText(int.Parse(text));
                        }
                        catch
                        {
                            status = managementObject.Properties["Status"].Value?.ToString() ?? "";
                        }
                        int healthstate = 0;
                        try
                        {
                            healthstate = int.Parse(managementObject.Properties["HealthState"].Value?.ToString() ?? "");
                        }
                        catch
                        {
                        }
                        bool integratedservicesenabled = false;
                        try
                        {
                            integratedservicesenabled = bool.Parse(managementObject.Properties["AllowIntegrationOnline"].Value?.ToString() ?? "");
                        }
                        catch
                        {
                        }
                        long memoryTotal = 0L;
                        try
                        {
                            // As in the CIM form, the total comes from MemoryAvailable, and
                            // availability is total * (100 - MemoryUsage) / 100.
                            memoryTotal = long.Parse(managementObject.Properties["MemoryAvailable"].Value?.ToString() ?? "");
                        }
                        catch
                        {
                        }
                        long memoryAvailable = 0L;
                        try
                        {
                            long memoryUsage = int.Parse(managementObject.Properties["MemoryUsage"].Value?.ToString() ?? "");
                            if (memoryUsage != int.MaxValue)
                                memoryAvailable = memoryTotal * (100L - memoryUsage) / 100L;
                        }
                        catch
                        {
                        }
                        var summary = new DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation()
                        {
                            HostName = hostname,
                            StateLastChangeTime = stateLastChangeTime,
                            Name = elementname,
                            ElementName = systemName,
                            UUID = uuid,
                            State = state,
                            StateNumber = stateNumber,
                            OtherEnabledEnabled = otherEnabledState,
                            Status = status,
                            GetMemoryAvailable = memoryAvailable,
                            GetHealthState = healthstate,
                            GetMemoryTotal = memoryTotal,
                            GetIntergratedServicesEnabled = integratedservicesenabled
                        };
                        summaries.Add(summary);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // As in the CIM form, summaries built before the failure stay in the returned list.
            error = $"error querying Hyper-V instances: {ex}";
        }
        return summaries;
    }

    /// <summary>
    /// Escapes a value for a single-quoted WQL literal. Backslashes must be doubled before quotes
    /// are escaped; otherwise the backslash added for a quote would itself be doubled. Example:
    /// it's becomes it\'s, and a\b becomes a\\b. A null value throws NullReferenceException, but
    /// the callers shown test for empty first.
    /// </summary>
    private static string EscapeWql(string value)
    {
        return value.Replace("\\", "\\\\").Replace("'", "\\'");
    }

    /// <summary>
    /// Maps four Status or Heartbeat codes to labels. Every other value, including 0 and negative
    /// numbers, yields 'Stopped'.
    /// </summary>
    private static string HeartbeatText(int value)
    {
        switch (value)
        {
            case 2:
                return "Running";
            case 6:
                return "Saved";
            case 12:
                return "Missing";
            case 13:
                return "Error";
            default:
                return "Stopped";
        }
    }

    /// <summary>
    /// Same target rule as the other dispatchers. name is passed on as the machine-name filter.
    /// </summary>
    public static List<DraroTec.ManagementEndpoint.Module.HyperV.VM_NetworkInformation> GetNetworkInformation(
      DraroTec.ManagementEndpoint.Module.HyperV.HyperVData hyperVData,
      CytaTro.Server.DraroTec.DraroTecRequest request,
      string name,
      string target)
    {
        return string.IsNullOrEmpty(target) || DraroTec.ManagementEndpoint.Module.HyperV.VM.HyperVModule_RemoteAPIVer() ? GetNetworkInformationWmi(hyperVData, request, name) : GetNetworkInformationCim(hyperVData, request, name);
    }

    /// <summary>
    /// Lists guest adapter configurations whose machine name equals filter exactly, with case; an
    /// empty filter keeps every adapter. It requires elevation. There is no outer try, so a failing
    /// scope, searcher or query reaches the caller.
    /// </summary>
    public static List<DraroTec.ManagementEndpoint.Module.HyperV.VM_NetworkInformation> GetNetworkInformationWmi(
      DraroTec.ManagementEndpoint.Module.HyperV.HyperVData hyperVData,
      CytaTro.Server.DraroTec.DraroTecRequest request,
      string filter)
    {
        if (!DraroTec.ManagementEndpoint.Module.HyperV.VM.IsElevated.CheckIsElevated())
            throw new Exception("Access Denied. This module must be run with elevated priviledges");
        List<DraroTec.ManagementEndpoint.Module.HyperV.VM_NetworkInformation> networks = new List<DraroTec.ManagementEndpoint.Module.HyperV.VM_NetworkInformation>();
        // name is overwritten for each adapter before it is used, so no value carries over between
        // loop passes.
        string name = "";
        string nameSpace = hyperVData.NamespaceVersion == DraroTec.ManagementEndpoint.Module.HyperV.HyperVData.NamespaceVersions.V2 ? V2Namespace : LegacyNamespace;
        ManagementScope managementScope = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetManagementScope(request, nameSpace);
        ObjectQuery objectQuery = new ObjectQuery(NetworkQuery);
        using (ManagementObjectSearcher managementObjectSearcher = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetManagementObjectSearcher(request, nameSpace, managementScope, objectQuery))
        {
            using (ManagementObjectCollection results = managementObjectSearcher.Get())
            {
                foreach (ManagementObject managementObject in results)
                {
                    try
                    {
                        // The machine name is taken from Name by deleting 'Microsoft:' and keeping
                        // the text before the first backslash. If reading it fails, the adapter is
                        // skipped.
                        string text = managementObject.Properties["Name"].Value?.ToString() ?? "";
                        name = text.Replace("Microsoft:", "").Split('\\')[0];
                        if (!string.IsNullOrEmpty(filter) && name != filter)
                            continue;
                    }
                    catch
                    {
                        continue;
                    }
                    // Multi-valued properties are joined with an empty separator, so two entries
                    // 'x' and 'y' become 'xy'. A null array leaves the field empty, and a value
                    // that is not a string array fails the cast and also leaves it empty.
                    string separator = string.Empty;
                    string ipaddress = "";
                    try
                    {
                        string[] strArray = (string[])managementObject.Properties["IPAddress"].Value;
                        if (strArray != null)
                            ipaddress = string.Join(separator, strArray);
                    }
                    catch
                    {
                    }
                    string macaddress = "";
                    try
                    {
                        string[] strArray = (string[])managementObject.Properties["MACAddress"].Value;
                        if (strArray != null)
                            macaddress = string.Join(separator, strArray);
                    }
                    catch
                    {
                    }
                    string subnetmast = "";
                    try
                    {
                        string[] strArray = (string[])managementObject.Properties["Subnet"].Value;
                        if (strArray != null)
                            subnetmast = string.Join(separator, strArray);
                    }
                    catch
                    {
                    }
                    string gateway = "";
                    try
                    {
                        string[] strArray = (string[])managementObject.Properties["Gateway"].Value;
                        if (strArray != null)
                            gateway = string.Join(separator, strArray);
                    }
                    catch
                    {
                    }
                    bool dhcpenabled = false;
                    try
                    {
                        // DhcpEnabled becomes false when it is missing or is not a bool string.
                        dhcpenabled = bool.Parse(managementObject.Properties["DhcpEnabled"].Value?.ToString() ?? "");
                    }
                    catch
                    {
                    }
                    // Each adapter that passes the filter gives one entry, so one machine can
                    // appear several times.
                    networks.Add(new DraroTec.ManagementEndpoint.Module.HyperV.VM_NetworkInformation()
                    {
                        IPAddress = ipaddress,
                        DHCPEnabled = dhcpenabled,
                        MACAddress = macaddress,
                        Name = name,
                        Netmask = subnetmast,
                        Gateway = gateway
                    });
                }
            }
        }
        return networks;
    }

    /// <summary>
    /// CIM form of the adapter list, with the same name extraction, filtering and joining. It has
    /// no elevation check, and it appends request.Server to the namespace.
    /// </summary>
    public static List<DraroTec.ManagementEndpoint.Module.HyperV.VM_NetworkInformation> GetNetworkInformationCim(
      DraroTec.ManagementEndpoint.Module.HyperV.HyperVData hyperVData,
      CytaTro.Server.DraroTec.DraroTecRequest request,
      string filter)
    {
        List<DraroTec.ManagementEndpoint.Module.HyperV.VM_NetworkInformation> networks = new List<DraroTec.ManagementEndpoint.Module.HyperV.VM_NetworkInformation>();
        string name = "";
        string nameSpace = $"{(hyperVData.NamespaceVersion == DraroTec.ManagementEndpoint.Module.HyperV.HyperVData.NamespaceVersions.V2 ? V2Namespace : LegacyNamespace)}{request.Server}";
        Microsoft.Management.Infrastructure.CimSession session = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetCimSession(request);
        IEnumerable<Microsoft.Management.Infrastructure.CimInstance> instances = session.QueryInstances(nameSpace, "WQL", NetworkQuery);
        foreach (Microsoft.Management.Infrastructure.CimInstance instance in instances)
        {
            try
            {
                // The 'Microsoft:' removal is case-sensitive here, unlike the lowercased processor
                // names in UpdateProcessorStatus.
                string text = instance.CimInstanceProperties["Name"].Value?.ToString() ?? "";
                name = text.Replace("Microsoft:", "").Split('\\')[0];
                if (!string.IsNullOrEmpty(filter) && name != filter)
                    continue;
            }
            catch
            {
                continue;
            }
            string separator = string.Empty;
            string ipaddress = "";
            try
            {
                string[] strArray = (string[])instance.CimInstanceProperties["IPAddress"].Value;
                if (strArray != null)
                    ipaddress = string.Join(separator, strArray);
            }
            catch
            {
            }
            string macaddress = "";
            try
            {
                string[] strArray = (string[])instance.CimInstanceProperties["MACAddress"].Value;
                if (strArray != null)
                    macaddress = string.Join(separator, strArray);
            }
            catch
            {
            }
            string subnetmast = "";
            try
            {
                string[] strArray = (string[])instance.CimInstanceProperties["Subnet"].Value;
                if (strArray != null)
                    subnetmast = string.Join(separator, strArray);
            }
            catch
            {
            }
            string gateway = "";
            try
            {
                string[] strArray = (string[])instance.CimInstanceProperties["Gateway"].Value;
                if (strArray != null)
                    gateway = string.Join(separator, strArray);
            }
            catch
            {
            }
            bool dhcpenabled = false;
            try
            {
                dhcpenabled = bool.Parse(instance.CimInstanceProperties["DhcpEnabled"].Value?.ToString() ?? "");
            }
            catch
            {
            }
            networks.Add(new DraroTec.ManagementEndpoint.Module.HyperV.VM_NetworkInformation()
            {
                IPAddress = ipaddress,
                DHCPEnabled = dhcpenabled,
                MACAddress = macaddress,
                Name = name,
                Netmask = subnetmast,
                Gateway = gateway
            });
        }
        return networks;
    }

    /// <summary>
    /// Linear search that returns the first summary whose ElementName equals elementName ordinally,
    /// with case, or null. When there are duplicates, only the first is ever updated.
    /// </summary>
    private static DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation FindSummary(
      List<DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation> summaries,
      string elementName)
    {
        foreach (DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation summary in summaries)
        {
            if (string.Equals(summary.ElementName, elementName))
                return summary;
        }
        return null;
    }

    /// <summary>
    /// Fills processor fields on existing summaries in place and returns nothing. Summaries that no
    /// processor names, and processors that match no summary, are left alone. Same target rule as
    /// the other dispatchers.
    /// </summary>
    public static void UpdateProcessorStatus(
      string target,
      DraroTec.ManagementEndpoint.Module.HyperV.HyperVData hyperVData,
      CytaTro.Server.DraroTec.DraroTecRequest request,
      List<DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation> summaries)
    {
        if (string.IsNullOrEmpty(target) || DraroTec.ManagementEndpoint.Module.HyperV.VM.HyperVModule_RemoteAPIVer())
            UpdateProcessorStatusWmi(hyperVData, request, summaries);
        else
            UpdateProcessorStatusCim(hyperVData, request, summaries);
    }

    /// <summary>
    /// Requires elevation. Walks every Msvm_Processor, links it to a summary by name, copies load,
    /// allocation, iteration and processor counts, and then derives HyperVisorStatus. When a
    /// machine has several processors, each one overwrites the same summary, so the last processor
    /// read decides the values.
    /// </summary>
    public static void UpdateProcessorStatusWmi(
      DraroTec.ManagementEndpoint.Module.HyperV.HyperVData hyperVData,
      CytaTro.Server.DraroTec.DraroTecRequest request,
      List<DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation> summaries)
    {
        if (!DraroTec.ManagementEndpoint.Module.HyperV.VM.IsElevated.CheckIsElevated())
            throw new Exception("Access Denied. This module must be run with elevated priviledges");
        DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation summary = null;
        string nameSpace = hyperVData.NamespaceVersion == DraroTec.ManagementEndpoint.Module.HyperV.HyperVData.NamespaceVersions.V2 ? V2Namespace : LegacyNamespace;
        ManagementScope managementScope = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetManagementScope(request, nameSpace);
        // No filter is applied in the query; matching to summaries happens per result.
        ObjectQuery objectQuery = new ObjectQuery("Select * From Msvm_Processor");
        using (ManagementObjectSearcher managementObjectSearcher = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetManagementObjectSearcher(request, nameSpace, managementScope, objectQuery))
        {
            using (ManagementObjectCollection results = managementObjectSearcher.Get())
            {
                foreach (ManagementObject managementObject in results)
                {
                    string instanceid = "";
                    try
                    {
                        // The summary key is the lowercased Name before the first backslash, with
                        // 'microsoft:' removed. 'localhost' is skipped, and so is any name without
                        // a summary.
                        string text = managementObject.Properties["Name"].Value?.ToString().ToLower() ?? "";
                        instanceid = text.Split('\\')[0].Replace("microsoft:", "");
                        if (string.Equals(instanceid, "localhost"))
                            continue;
                        summary = FindSummary(summaries, instanceid);
                        if (summary == null)
                            continue;
                    }
                    catch
                    {
                        continue;
                    }
                    // Each field is assigned to the summary only after a successful parse, so a
                    // failure keeps whatever value the summary already held.
                    long loadPercentage = 0;
                    try
                    {
                        loadPercentage = long.Parse(managementObject.Properties["LoadPercentage"].Value == null ? string.Empty : managementObject.Properties["LoadPercentage"].Value.ToString().ToLower());
                        summary.LoadPercentage = loadPercentage;
                    }
                    catch
                    {
                    }
                    bool isallocated = false;
                    try
                    {
                        // No null test here: a null IsAllocated throws inside the try, and
                        // isallocated stays false.
                        isallocated = bool.Parse(managementObject.Properties["IsAllocated"].Value.ToString());
                        summary.IsAllocated = isallocated;
                    }
                    catch
                    {
                    }
                    long numberOfIterations = 0;
                    try
                    {
                        numberOfIterations = long.Parse(managementObject.Properties["NumberOfIterations"].Value == null ? string.Empty : managementObject.Properties["NumberOfIterations"].Value.ToString().ToLower());
                        summary.NumberOfIterations = numberOfIterations;
                    }
                    catch
                    {
                    }
                    long numberOfProcessors = 0;
                    try
                    {
                        numberOfProcessors = long.Parse(managementObject.Properties["NumberOfProcessors"].Value == null ? string.Empty : managementObject.Properties["NumberOfProcessors"].Value.ToString().ToLower());
                        summary.NumberOfProcessors = numberOfProcessors;
                    }
                    catch
                    {
                    }
                    // Status rules: allocated with Initialized true gives 'Running'. Allocated but
                    // not initialized uses summary.LoadPercentage: negative gives 'Stopped', above
                    // 80 gives 'Overloaded', 0 to 80 gives 'Paused', and int.MaxValue gives empty.
                    // Not allocated while the summary still shows IsAllocated true gives 'Down';
                    // anything else gives empty. Example: allocated, Initialized false and load 85
                    // give 'Overloaded'.
                    try
                    {
                        string hypervisorstatus = "";
                        if (isallocated)
                        {
                            // If Initialized is null or not a bool string, bool.Parse throws and
                            // the catch leaves HyperVisorStatus unchanged.
                            bool initialized = bool.Parse(managementObject.Properties["Initialized"].Value == null ? string.Empty : managementObject.Properties["Initialized"].Value.ToString());
                            if (initialized)
                                hypervisorstatus = "Running";
                            else if (summary != null)
                            {
                                long percentage = summary.LoadPercentage;
                                // LoadPercentage may come from an earlier processor of the same
                                // machine if this processor's value failed to parse.
                                if (percentage != int.MaxValue)
                                    hypervisorstatus = percentage >= 0L ? (percentage > 80L ? "Overloaded" : "Paused") : "Stopped";
                            }
                        }
                        else if (summary != null && summary.IsAllocated)
                            hypervisorstatus = "Down";
                        summary.HyperVisorStatus = hypervisorstatus;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }

    /// <summary>
    /// CIM form of UpdateProcessorStatusWmi, with the same matching and status rules. It skips the
    /// elevation check and appends request.Server to the namespace.
    /// </summary>
    public static void UpdateProcessorStatusCim(
      DraroTec.ManagementEndpoint.Module.HyperV.HyperVData hyperVData,
      CytaTro.Server.DraroTec.DraroTecRequest request,
      List<DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation> summaries)
    {
        DraroTec.ManagementEndpoint.Module.HyperV.VM_SummaryInformation summary = null;
        string nameSpace = $"{(hyperVData.NamespaceVersion == DraroTec.ManagementEndpoint.Module.HyperV.HyperVData.NamespaceVersions.V2 ? V2Namespace : LegacyNamespace)}{request.Server}";
        Microsoft.Management.Infrastructure.CimSession session = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetCimSession(request);
        IEnumerable<Microsoft.Management.Infrastructure.CimInstance> instances = session.QueryInstances(nameSpace, "WQL", "Select * From Msvm_Processor");
        foreach (Microsoft.Management.Infrastructure.CimInstance instance in instances)
        {
            var properties = instance.CimInstanceProperties;
            string instanceid = "";
            try
            {
                // A null Name becomes empty, which FindSummary matches only against a summary
                // whose ElementName is empty.
                string text = properties["Name"].Value == null ? string.Empty : properties["Name"].Value.ToString().ToLower();
                instanceid = text.Split('\\')[0].Replace("microsoft:", "");
                if (string.Equals(instanceid, "localhost"))
                    continue;
                summary = FindSummary(summaries, instanceid);
                if (summary == null)
                    continue;
            }
            catch
            {
                continue;
            }
            long loadPercentage = 0;
            try
            {
                loadPercentage = long.Parse(properties["LoadPercentage"].Value == null ? string.Empty : properties["LoadPercentage"].Value.ToString().ToLower());
                summary.LoadPercentage = loadPercentage;
            }
            catch
            {
            }
            bool isallocated = false;
            try
            {
                // A null IsAllocated becomes an empty string, which bool.Parse still rejects, so
                // isallocated stays false.
                isallocated = bool.Parse(properties["IsAllocated"].Value == null ? string.Empty : properties["IsAllocated"].Value.ToString().ToLower());
                summary.IsAllocated = isallocated;
            }
            catch
            {
            }
            long numberOfIterations = 0;
            try
            {
                numberOfIterations = long.Parse(properties["NumberOfIterations"].Value == null ? string.Empty : properties["NumberOfIterations"].Value.ToString().ToLower());
                summary.NumberOfIterations = numberOfIterations;
            }
            catch
            {
            }
            long numberOfProcessors = 0;
            try
            {
                numberOfProcessors = long.Parse(properties["NumberOfProcessors"].Value == null ? string.Empty : properties["NumberOfProcessors"].Value.ToString().ToLower());
                summary.NumberOfProcessors = numberOfProcessors;
            }
            catch
            {
            }
            try
            {
                string hypervisorstatus = "";
                if (isallocated)
                {
                    // A null Initialized becomes an empty string, which throws into the catch and
                    // leaves HyperVisorStatus untouched.
                    bool initialized = bool.Parse(properties["Initialized"].Value == null ? string.Empty : properties["Initialized"].Value.ToString().ToLower());
                    if (initialized)
                        hypervisorstatus = "Running";
                    else if (summary != null)
                    {
                        long percentage = summary.LoadPercentage;
                        if (percentage != int.MaxValue)
                            hypervisorstatus = percentage >= 0L ? (percentage > 80L ? "Overloaded" : "Paused") : "Stopped";
                    }
                }
                else if (summary != null && summary.IsAllocated)
                    hypervisorstatus = "Down";
                summary.HyperVisorStatus = hypervisorstatus;
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Pairs subsystem items with their status text taken from XML documents. states and items are
    /// appended together, so index i of one list matches index i of the other. The loop visits
    /// indices 0 to Length-2, so the final element is not read, and a null array adds nothing.
    /// </summary>
    private static void CollectSubsystemStates(
      string[] documents,
      List<string> states,
      List<string> items)
    {
        if (documents != null)
        {
            for (int index = 0; index < documents.Length - 1; ++index)
            {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                // A null entry becomes an empty string, which LoadXml rejects with an
                // XmlException. Nothing catches it here, so it leaves the method.
                xmlDocument.LoadXml(documents[index] ?? "");
                System.Xml.XmlNode itemNode = xmlDocument.SelectSingleNode(".//property[@name='Subsystem_Item']");
                if (itemNode != null)
                {
                    string item = "";
                    // The item text is taken only when the property element has exactly one child
                    // node. Zero or several children leave it empty, and the document is skipped.
                    if (itemNode.ChildNodes.Count == 1)
                        item = itemNode.ChildNodes[0].InnerText;
                    if (!string.IsNullOrEmpty(item))
                    {
                        // SelectSingleNode returns null when the status property is absent, and
                        // reading InnerText then throws NullReferenceException.
                        string innerText = xmlDocument.SelectSingleNode(".//property[@name='TomcatStatus']").InnerText;
                        // An empty status leaves both lists unchanged, which keeps them aligned.
                        if (!string.IsNullOrEmpty(innerText))
                        {
                            states.Add(innerText);
                            items.Add(item);
                        }
                    }
                }
            }
        }
    }

    private string EmptyText() => "";

    /// <summary>
    /// Maps EnabledState codes to labels. Unlisted codes return their decimal digits (for example
    /// 11 gives '11'), and 5 maps to an empty string. Several codes share a label; for example 10,
    /// 32770 and 32777 all give 'Saving'.
    /// </summary>
    private static string EnabledStateText(ushort value) => value switch
    {
        0 => "Unknown",
        1 => "Other",
        2 => "Running",
        3 => "Stopped",
        4 => "Shutting Down",
        5 => "",
        6 => "Paused",
        7 => "Suspended",
        8 => "Starting",
        9 => "Snapshotting",
        10 => "Saving",
        32768 => "Snapshotting",
        32769 => "Stopping",
        32770 => "Saving",
        32771 => "Pausing",
        32773 => "Suspending",
        32774 => "Starting",
        32776 => "Resuming",
        32777 => "Saving",
        _ => value.ToString()
    };

    /// <summary>
    /// Maps three Status codes to fixed labels and returns the digits of any other value, for
    /// example 2 gives '2'.
    /// </summary>
    private static string HealthStateText(ushort value) => value switch
    {
        5 => "Lost Comms with Main Batch",
        20 => "Starting Batch",
        25 => "Missing batch drive or TCP Timeout",
        _ => value.ToString()
    };

    /// <summary>
    /// Builds text from up to two OtherEnabledState codes. The first code selects a base label,
    /// which is empty for unlisted codes. The second code, when present and the first is not 2,
    /// appends a suffix. Examples: {3, 32769} gives 'OK - Creating Snapshot', {9, 32769} gives ' -
    /// Creating Snapshot' with a leading space, and {2, 32769} gives 'Running'. Elements after the
    /// second are ignored.
    /// </summary>
    private static string OtherEnabledStateText(ushort[] value)
    {
        string str = string.Empty;
        if (value == null || value.Length == 0)
            return str;
        switch (value[0])
        {
            case 2:
                str = "Running";
                break;
            case 3:
                str = "OK";
                break;
            case 5:
                str = "Error";
                break;
            case 10:
                str = "No Contact";
                break;
            case 11:
                str = "Lost Communication";
                break;
            case 15:
                str = "Degraded/Warning";
                break;
        }
        if (value.Length == 1 || value[0] == 2)
            return str;
        // An unlisted second code leaves the base label unchanged.
        switch (value[1])
        {
            case 32768:
                str = $"{str} - Updating Resources";
                break;
            case 32769:
                str = $"{str} - Creating Snapshot";
                break;
            case 32770:
                str = $"{str} - Applying Snapshot";
                break;
            case 32771:
                str = $"{str} - Applying Synthetic Changes";
                break;
            case 32772:
                str = $"{str} - Applying Realized Changes";
                break;
            case 32773:
                str = $"{str} - Discarding";
                break;
            case 32774:
                str = $"{str} - Merging";
                break;
        }
        return str;
    }

    /// <summary>
    /// Converts a CIM DateTime to local time. Null, or any value that is not a DateTime, gives
    /// DateTime.MinValue. ToLocalTime treats a value of Unspecified kind as UTC.
    /// </summary>
    private static System.DateTime ToLocalDateTime(object value)
    {
        if (value == null)
            return System.DateTime.MinValue;
        System.DateTime? dateTime = value as System.DateTime?;
        return !dateTime.HasValue ? System.DateTime.MinValue : dateTime.Value.ToLocalTime();
    }

    /// <summary>
    /// Parses the fixed 25-character DMTF layout yyyymmddHHMMSS.mmmmmmsUUU. Null, empty, non-string
    /// or wrong-length input gives DateTime.MinValue. Zero fields fall back: the year to the
    /// current year, the month and day to 1. Only the first three microsecond digits are kept, as
    /// milliseconds. The UTC offset in the last four characters is ignored, and the result is
    /// treated as UTC and converted to local time.
    /// </summary>
    private static System.DateTime ParseDmtfDateTime(object value)
    {
        int year = System.DateTime.Now.Year, month = 1, day = 1, hour = 0, minute = 0, second = 0, ms = 0;
        string timeElement;
        if (value == null)
            return System.DateTime.MinValue;
        // A value that is not a string, such as a DateTime already converted by the library,
        // becomes null here and yields MinValue below.
        string input = value as string;
        if (string.Equals(string.Empty, input) || input == null)
            return System.DateTime.MinValue;
        if (input.Length != 25)
            return System.DateTime.MinValue;
        // Non-digit text in any field makes int.Parse throw. An impossible combination, such as
        // month 13, makes the DateTime constructor throw ArgumentOutOfRangeException.
        timeElement = input.Substring(0, 4);
        if ("0000".Equals(timeElement) == false)
            year = int.Parse(timeElement);
        timeElement = input.Substring(4, 2);
        if ("00".Equals(timeElement) == false)
            month = int.Parse(timeElement);
        timeElement = input.Substring(6, 2);
        if ("00".Equals(timeElement) == false)
            day = int.Parse(timeElement);
        timeElement = input.Substring(8, 2);
        if ("00".Equals(timeElement) == false)
            hour = int.Parse(timeElement);
        timeElement = input.Substring(10, 2);
        if ("00".Equals(timeElement) == false)
            minute = int.Parse(timeElement);
        timeElement = input.Substring(12, 2);
        if ("00".Equals(timeElement) == false)
            second = int.Parse(timeElement);
        // Index 14 holds the '.' separator, so the fraction starts at index 15.
        timeElement = input.Substring(15, 3);
        if ("000".Equals(timeElement) == false)
            ms = int.Parse(timeElement);
        return new System.DateTime(year, month, day, hour, minute, second, ms).ToLocalTime();
    }

    /// <summary>
    /// Returns the first Msvm_VirtualSystemSettingData related through Msvm_SettingsDefineState to
    /// the object returned by VM.GetTargetComputer, or null when none is related. The machine takes
    /// the ManagedElement role and the setting takes SettingData. Requires elevation.
    /// </summary>
    private static ManagementObject GetVirtualSystemSettingData(
      string name,
      ManagementScope scope)
    {
        if (!DraroTec.ManagementEndpoint.Module.HyperV.VM.IsElevated.CheckIsElevated())
            throw new Exception("Access Denied. This module must be run with elevated priviledges");
        ManagementObject virtualMachine = DraroTec.ManagementEndpoint.Module.HyperV.VM.GetTargetComputer(name, scope);
        // A null result from GetTargetComputer makes this call throw NullReferenceException, which
        // GetSummaryInformationWmi turns into its error text.
        ManagementObjectCollection settings = virtualMachine.GetRelated("Msvm_VirtualSystemSettingData", "Msvm_SettingsDefineState", null, null, "SettingData", "ManagedElement", false, null);
        ManagementObject settingData = null;
        // Only the first related object is kept; with several, the collection's enumeration order
        // decides which one.
        foreach (ManagementObject setting in settings)
        {
            settingData = setting;
            break;
        }
        return settingData;
    }
}
