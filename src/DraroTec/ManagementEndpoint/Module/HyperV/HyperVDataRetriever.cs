/*
 * Reads virtual machine data from a host over either a CIM session
 * (Microsoft.Management.Infrastructure) or classic WMI (System.Management), and turns it into
 * HyperVInstanceEntry, VM_SummaryInformation and VM_NetworkInformation objects. Each public entry
 * point picks its transport from a mode string or WmiHelper.ForceWmi(), then calls a Cim or Wmi
 * twin. The twins run the same query and do the same field mapping. The namespace is chosen by
 * data.NamespaceVersion, and connections, scopes and searchers come from WmiHelper.
 * UpdateMemoryInformation edits summaries that GetSummaryInformation has already built, matching
 * them by name, so it must run after that call. Private helpers turn numeric status codes into
 * text and convert CIM or DMTF timestamps to UTC DateTime values.
 */
using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Generic;
using RoyalCommon.Server.DraroTec;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Xml;

#nullable enable
namespace DraroTec.ManagementEndpoint.Module.HyperV;

/// <summary>
/// Every member except GetEmptyValue is static. The class keeps no state apart from the read-only
/// strings below, so its methods can be called in any order, except for the summary-then-memory
/// order noted in the overview.
/// </summary>
internal class HyperVDataRetriever
{
  /// <summary>
  /// These strings are resolved once, when the type is initialised. Every method picks V2Namespace
  /// or V1Namespace by comparing data.NamespaceVersion with NamespaceVersions.V2, so any other
  /// version value falls back to V1.
  /// </summary>
  private static readonly string V1Namespace = omvgm.fsprg(3925);
  private static readonly string V2Namespace = omvgm.fsprg(3919);
  /// <summary>
  /// The CIM and WMI readers share the same query text, so both transports select the same rows.
  /// SummaryQuery is only a base: the summary readers append a name clause to it when a filter is
  /// given.
  /// </summary>
  private static readonly string ComputerSystemQuery = omvgm.fsprg(3884);
  private static readonly string SummaryQuery = omvgm.fsprg(3680);
  private static readonly string NetworkAdapterQuery = omvgm.fsprg(3442);

  /// <summary>
  /// transportMode is matched with ordinal string.Equals against one constant. A null or different
  /// value selects CIM unless WmiHelper.ForceWmi() returns true. The result is whatever count the
  /// chosen twin returns.
  /// </summary>
  public static int GetInstances(
    HyperVData data,
    DraroTecRequest request,
    string vmNameFilter,
    string transportMode,
    int vmLimit)
  {
    if (string.Equals(transportMode, omvgm.fsprg(8820)) || WmiHelper.ForceWmi())
      return GetInstancesWmi(data, request, vmNameFilter, vmLimit);
    return GetInstancesCim(data, request, vmNameFilter, vmLimit);
  }

  public static int GetInstancesCim(
    HyperVData data,
    DraroTecRequest request,
    string vmNameFilter,
    int vmLimit)
  {
    // The CIM path builds a full namespace path from the host name in the request. The WMI twin
    // instead hands the bare namespace to WmiHelper.GetManagementScope.
    string nameSpace = WmiHelper.GetNamespacePath(data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? V2Namespace : V1Namespace, WmiHelper.GetHostName(request));
    CimSession session = WmiHelper.GetCimSession(request);
    // added counts the entries appended. index counts rows skipped for the offset plus rows
    // appended, and is the return value. Example with offset 2, limit 2 and six matching rows: the
    // first two rows only raise index to 2, the next two are added (index 4, added 2), and the
    // fifth row hits the limit and ends the loop, so 4 is returned.
    int added = 0;
    int index = 0;
    string elementName = string.Empty;
    foreach (CimInstance instance in WmiHelper.QueryInstances(session, nameSpace, ComputerSystemQuery))
    {
      // WmiHelper.GetOffset is read again for every row. While fewer rows than the offset have
      // been seen, a row only advances index. If the offset is larger than the row count, nothing
      // is added and the return equals the number of rows read.
      if (WmiHelper.GetOffset(request) != 0L && index < WmiHelper.GetOffset(request))
      {
        ++index;
        continue;
      }
      // A vmLimit of 0 means no limit. The check comes before any property is read, so the loop
      // stops at the first row after the limit is reached.
      if (vmLimit != 0 && added >= vmLimit)
        break;
      CimKeyedCollection<CimProperty> properties = instance.CimInstanceProperties;
      // A null element name becomes an empty string. Otherwise surrounding whitespace is trimmed,
      // and that trimmed text is both compared below and stored as Name.
      elementName = properties[omvgm.fsprg(11181)].Value == null ? string.Empty : properties[omvgm.fsprg(11181)].Value.ToString()!.Trim();
      // A row whose element name equals its id property is skipped. It moves neither counter, so
      // it does not count toward the offset or the limit.
      if (elementName == properties[omvgm.fsprg(11159)].Value.ToString())
        continue;
      // The filter is trimmed and compared case-insensitively under the current culture. An empty
      // or null filter accepts every row. Rejected rows also move neither counter.
      if (!string.IsNullOrEmpty(vmNameFilter) && !string.Equals(vmNameFilter.Trim(), elementName, StringComparison.CurrentCultureIgnoreCase))
        continue;
      string id = properties[omvgm.fsprg(11159)].Value.ToString()!;
      // The same enabled-state property is parsed twice: once for its text through GetStateText
      // and once for the raw code. Nothing here is wrapped in try, so a missing property or a
      // parse failure goes up to the caller.
      string state = GetStateText(ushort.Parse(properties[omvgm.fsprg(11144)].Value.ToString()!));
      ushort enabledState = ushort.Parse(properties[omvgm.fsprg(11144)].Value.ToString()!);
      string healthState = GetHealthStateText(ushort.Parse(properties[omvgm.fsprg(10283)].Value.ToString()!));
      // The value is cast straight to ushort[] and handed to GetOperationalStatusText, which reads
      // only the first two elements.
      string operationalStatus = GetOperationalStatusText((ushort[])properties[omvgm.fsprg(11809)].Value);
      string upTime;
      // A missing or zero value leaves UpTime empty. Otherwise the number is taken as
      // milliseconds. For example, 90061000 gives a TimeSpan of 1 day, 1 hour, 1 minute and 1
      // second, which is then formatted with the constant format string.
      if (properties[omvgm.fsprg(11992)].Value != null && ulong.Parse(properties[omvgm.fsprg(11992)].Value.ToString()!) != 0UL)
      {
        TimeSpan onTime = TimeSpan.FromMilliseconds(ulong.Parse(properties[omvgm.fsprg(11992)].Value.ToString()!));
        upTime = onTime.ToString(omvgm.fsprg(11730));
      }
      else
        upTime = string.Empty;
      // A null property gives a null timestamp. A value that is not a boxed DateTime gives
      // DateTime.MinValue through ConvertCimDateTime. Any other value is converted to UTC.
      DateTime? startTime = properties[omvgm.fsprg(14162)].Value != null ? new DateTime?(ConvertCimDateTime(properties[omvgm.fsprg(14162)].Value)) : new DateTime?();
      DateTime? lastConfigurationUpdate = properties[omvgm.fsprg(15714)].Value != null ? new DateTime?(ConvertCimDateTime(properties[omvgm.fsprg(15714)].Value)) : new DateTime?();
      DateTime? lastStateChange = properties[omvgm.fsprg(15680)].Value != null ? new DateTime?(ConvertCimDateTime(properties[omvgm.fsprg(15680)].Value)) : new DateTime?();
      int? processId;
      // A process id of 0 is treated the same as a missing one and stored as null.
      if (properties[omvgm.fsprg(15668)].Value == null || ulong.Parse(properties[omvgm.fsprg(15668)].Value.ToString()!) == 0UL)
        processId = new int?();
      else
        processId = new int?(int.Parse(properties[omvgm.fsprg(15668)].Value.ToString()!));
      // Entries are appended to the caller's data.HyperVInstances list without clearing it first,
      // so repeated calls add to what is already there.
      data.HyperVInstances.Add(new HyperVInstanceEntry
      {
        Id = id,
        State = state,
        EnabledState = enabledState,
        HealthState = healthState,
        OperationalStatus = operationalStatus,
        UpTime = upTime,
        StartTime = startTime,
        LastConfigurationUpdate = lastConfigurationUpdate,
        LastStateChange = lastStateChange,
        ProcessId = processId,
        Name = elementName
      });
      ++index;
      ++added;
    }
    return index;
  }

  public static int GetInstancesWmi(
    HyperVData data,
    DraroTecRequest request,
    string vmNameFilter,
    int vmLimit)
  {
    // The System.Management path exists only on Windows. On any other platform this throws
    // PlatformNotSupportedException before any query runs.
    if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
      throw new PlatformNotSupportedException();
    int added = 0;
    int index = 0;
    string nameSpace = data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? V2Namespace : V1Namespace;
    ManagementScope scope = WmiHelper.GetManagementScope(request, nameSpace);
    ObjectQuery query = new ObjectQuery(ComputerSystemQuery);
    using (ManagementObjectSearcher searcher = WmiHelper.GetSearcher(request, nameSpace, scope, query))
    {
      using (ManagementObjectCollection collection = searcher.Get())
      {
        string elementName = string.Empty;
        foreach (ManagementObject computerSystem in collection)
        {
          // The offset and limit handling here is the same as in GetInstancesCim, including the
          // return value of index.
          if (WmiHelper.GetOffset(request) != 0L && index < WmiHelper.GetOffset(request))
          {
            ++index;
            continue;
          }
          if (vmLimit != 0 && added >= vmLimit)
            break;
          // A null element name becomes empty, and otherwise it is trimmed. A row whose name
          // equals its id property is skipped without moving either counter.
          elementName = computerSystem[omvgm.fsprg(15464)] == null ? string.Empty : computerSystem[omvgm.fsprg(15464)].ToString()!.Trim();
          if (elementName == computerSystem[omvgm.fsprg(15445)].ToString())
            continue;
          // The filter is trimmed and both sides are upper-cased with the current culture before
          // the ordinal != comparison, which gives a case-insensitive match.
          if (!string.IsNullOrEmpty(vmNameFilter) && vmNameFilter.Trim().ToUpper() != elementName.ToUpper())
            continue;
          string id = computerSystem[omvgm.fsprg(15445)].ToString()!;
          string state = GetStateText(ushort.Parse(computerSystem[omvgm.fsprg(15449)].ToString()!));
          ushort enabledState = ushort.Parse(computerSystem[omvgm.fsprg(15449)].ToString()!);
          string healthState = GetHealthStateText(ushort.Parse(computerSystem[omvgm.fsprg(15438)].ToString()!));
          string operationalStatus = GetOperationalStatusText((ushort[])computerSystem[omvgm.fsprg(15410)]);
          string upTime;
          if (computerSystem[omvgm.fsprg(15404)] != null && ulong.Parse(computerSystem[omvgm.fsprg(15404)].ToString()!) != 0UL)
          {
            TimeSpan onTime = TimeSpan.FromMilliseconds(ulong.Parse(computerSystem[omvgm.fsprg(15404)].ToString()!));
            upTime = onTime.ToString(omvgm.fsprg(15385));
          }
          else
            upTime = string.Empty;
          // System.Management returns datetime properties as DMTF strings, so this path uses
          // ConvertDmtfDateTime where the CIM path uses ConvertCimDateTime.
          DateTime? startTime = computerSystem[omvgm.fsprg(15375)] != null ? new DateTime?(ConvertDmtfDateTime(computerSystem[omvgm.fsprg(15375)])) : new DateTime?();
          DateTime? lastConfigurationUpdate = computerSystem[omvgm.fsprg(15589)] != null ? new DateTime?(ConvertDmtfDateTime(computerSystem[omvgm.fsprg(15589)])) : new DateTime?();
          DateTime? lastStateChange = computerSystem[omvgm.fsprg(15579)] != null ? new DateTime?(ConvertDmtfDateTime(computerSystem[omvgm.fsprg(15579)])) : new DateTime?();
          int? processId;
          if (computerSystem[omvgm.fsprg(15567)] != null && ulong.Parse(computerSystem[omvgm.fsprg(15567)].ToString()!) != 0UL)
            processId = new int?(int.Parse(computerSystem[omvgm.fsprg(15567)].ToString()!));
          else
            processId = new int?();
          data.HyperVInstances.Add(new HyperVInstanceEntry
          {
            Id = id,
            State = state,
            EnabledState = enabledState,
            HealthState = healthState,
            OperationalStatus = operationalStatus,
            UpTime = upTime,
            StartTime = startTime,
            LastConfigurationUpdate = lastConfigurationUpdate,
            LastStateChange = lastStateChange,
            ProcessId = processId,
            Name = elementName
          });
          ++index;
          ++added;
        }
        // The collection is disposed here and again by the enclosing using. The empty catch
        // ignores any exception from this first call.
        try
        {
          collection.Dispose();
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
    // The return value counts offset-skipped rows plus added rows, the same as the CIM twin.
    return index;
  }

  public static List<VM_SummaryInformation> GetSummaryInformation(
    string mode,
    HyperVData data,
    DraroTecRequest request,
    string vmNameFilter,
    out string lastErrorMessage)
  {
    // The dispatch works like GetInstances: an ordinal match of mode against one constant, or
    // ForceWmi, selects WMI, and anything else selects CIM.
    if (string.Equals(mode, omvgm.fsprg(948)) || WmiHelper.ForceWmi())
      return GetSummaryInformationWmi(data, request, vmNameFilter, out lastErrorMessage);
    return GetSummaryInformationCim(data, request, vmNameFilter, out lastErrorMessage);
  }

  public static List<VM_SummaryInformation> GetSummaryInformationCim(
    HyperVData data,
    DraroTecRequest request,
    string vmNameFilter,
    out string lastErrorMessage)
  {
    // lastErrorMessage stays empty unless the outer catch runs, so an empty value means the query
    // and the loop finished.
    lastErrorMessage = "";
    string query = SummaryQuery;
    List<VM_SummaryInformation> vmSummaryInformationList = new List<VM_SummaryInformation>();
    try
    {
      // The filter is passed through EscapeWql so that quotes or backslashes in it cannot end the
      // string literal early. It is then placed between two constant fragments appended to
      // SummaryQuery.
      if (!string.IsNullOrEmpty(vmNameFilter))
        query = query + omvgm.fsprg(944) + EscapeWql(vmNameFilter) + omvgm.fsprg(918);
      string nameSpace = WmiHelper.GetNamespacePath(data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? V2Namespace : V1Namespace, WmiHelper.GetHostName(request));
      CimSession session = WmiHelper.GetCimSession(request);
      foreach (CimInstance instance in WmiHelper.QueryInstances(session, nameSpace, query))
      {
        CimKeyedCollection<CimProperty> properties = instance.CimInstanceProperties;
        string name = "";
        // Each field below is read in its own try block. A missing or malformed property leaves
        // only that field at its default (empty string, 0, false or null), and the row is still
        // added.
        try
        {
          // The name is the trimmed path with one constant substring removed, cut at the first
          // backslash. For example, a remaining "VM1\x\y" gives "VM1", and a path with no
          // backslash is kept whole.
          string path = properties[omvgm.fsprg(912)].Value == null ? string.Empty : properties[omvgm.fsprg(912)].Value.ToString()!.Trim();
          path = path.Replace(omvgm.fsprg(923), "");
          name = path.Split('\\')[0];
        }
        catch
        {
        }
        DateTime? creationTime = new DateTime?();
        try
        {
          creationTime = properties[omvgm.fsprg(910)].Value != null ? new DateTime?(ConvertCimDateTime(properties[omvgm.fsprg(910)].Value)) : new DateTime?();
        }
        catch
        {
        }
        string version = "";
        try
        {
          version = properties[omvgm.fsprg(627)].Value == null ? string.Empty : properties[omvgm.fsprg(627)].Value.ToString()!.Trim();
        }
        catch
        {
        }
        string guestOperatingSystem = "";
        try
        {
          guestOperatingSystem = properties[omvgm.fsprg(635)].Value == null ? string.Empty : properties[omvgm.fsprg(635)].Value.ToString()!.Trim();
        }
        catch
        {
        }
        string subType = "";
        try
        {
          // The value is split on ':' and the fourth part is kept. For example, "a:b:c:d:e" gives
          // "d". With fewer than four parts the index fails and subType stays empty.
          subType = properties[omvgm.fsprg(592)].Value == null ? string.Empty : properties[omvgm.fsprg(592)].Value.ToString()!.Split(':')[3];
        }
        catch
        {
        }
        string notes = "";
        try
        {
          string value = properties[omvgm.fsprg(589)].Value?.ToString() ?? "";
          // The notes text has one constant sequence replaced by another. The WMI twin stores
          // notes without this replacement.
          notes = value.Replace(omvgm.fsprg(550), omvgm.fsprg(526));
        }
        catch
        {
        }
        ushort processorLoad = 0;
        try
        {
          // A null Value throws at ToString, and the catch leaves the load at 0.
          processorLoad = ushort.Parse(properties[omvgm.fsprg(521)].Value.ToString()!);
        }
        catch
        {
        }
        ushort[]? processorLoadHistory = null;
        try
        {
          // A null Value casts to null. A value of another array type throws and leaves the
          // history null.
          processorLoadHistory = (ushort[])properties[omvgm.fsprg(767)].Value;
        }
        catch
        {
        }
        string heartbeat = "";
        try
        {
          // A numeric heartbeat is mapped to text by GetHeartbeatText. If it does not parse as an
          // int, the catch stores the raw text instead, or an empty string if the value is null.
          string value = properties[omvgm.fsprg(724)].Value?.ToString() ?? "";
          heartbeat = GetHeartbeatText(int.Parse(value));
        }
        catch
        {
          heartbeat = properties[omvgm.fsprg(724)].Value?.ToString() ?? "";
        }
        int availableMemoryBuffer = 0;
        try
        {
          // A missing value becomes "", which int.Parse rejects, so the buffer stays 0.
          availableMemoryBuffer = int.Parse(properties[omvgm.fsprg(734)].Value?.ToString() ?? "");
        }
        catch
        {
        }
        bool spansNumaNodes = false;
        try
        {
          spansNumaNodes = bool.Parse(properties[omvgm.fsprg(692)].Value?.ToString() ?? "");
        }
        catch
        {
        }
        long memoryUsage = 0;
        try
        {
          // memoryUsage is read before memoryDemand because the demand below is calculated from
          // it. If this parse fails, the demand is 0 as well.
          memoryUsage = long.Parse(properties[omvgm.fsprg(681)].Value?.ToString() ?? "");
        }
        catch
        {
        }
        long memoryDemand = 0;
        try
        {
          // Demand is usage times (100 minus available) divided by 100 using integer arithmetic.
          // For example, usage 4096 with 25 gives 3072, and with -10 gives 4505. When the property
          // equals int.MaxValue, no demand is calculated and it stays 0.
          long memoryAvailable = int.Parse(properties[omvgm.fsprg(669)].Value?.ToString() ?? "");
          if (memoryAvailable != int.MaxValue)
            memoryDemand = memoryUsage * (100L - memoryAvailable) / 100L;
        }
        catch
        {
        }
        vmSummaryInformationList.Add(new VM_SummaryInformation
        {
          Name = name,
          CreationTime = creationTime,
          Version = version,
          GuestOperatingSystem = guestOperatingSystem,
          VirtualSystemSubType = subType,
          Notes = notes,
          ProcessorLoad = processorLoad,
          ProcessorLoadHistory = processorLoadHistory,
          Heartbeat = heartbeat,
          MemoryDemand = memoryDemand,
          AvailableMemoryBuffer = availableMemoryBuffer,
          MemoryUsage = memoryUsage,
          MemorySpansPhysicalNumaNodes = spansNumaNodes
        });
      }
    }
    catch (Exception ex)
    {
      // Any exception outside the per-field blocks, such as a failed session or query, ends the
      // loop. The message is the constant prefix followed by the exception's ToString() text.
      lastErrorMessage = omvgm.fsprg(653) + ex;
    }
    // After an error, the list still holds the rows added before the failure.
    return vmSummaryInformationList;
  }

  /// <summary>
  /// This asks a service object for summary data about one system instead of querying. vmNameFilter
  /// is used as an object path, not as a name pattern, and the result holds at most one entry.
  /// </summary>
  public static List<VM_SummaryInformation> GetSummaryInformationFromService(
    HyperVData data,
    DraroTecRequest request,
    string vmNameFilter,
    out string lastErrorMessage)
  {
    if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
      throw new PlatformNotSupportedException();
    lastErrorMessage = "";
    List<VM_SummaryInformation> vmSummaryInformationList = new List<VM_SummaryInformation>();
    try
    {
      ManagementScope managementScope = WmiHelper.GetManagementScope(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? V2Namespace : V1Namespace);
      // The service object is fetched by a constant class name within the scope built for the
      // chosen namespace version.
      ManagementObject managementService = WmiHelper.GetServiceObject(managementScope, omvgm.fsprg(342));
      // The first object related to the given path is used. If none exists, the null is
      // dereferenced when its path is read, and the outer catch records that exception.
      ManagementObject virtualSystem = GetFirstRelatedObject(vmNameFilter, managementScope)!;
      ManagementObject[] managementObjectArray = new ManagementObject[1];
      managementObjectArray[0] = virtualSystem;
      ManagementBaseObject inParams = managementService.GetMethodParameters(omvgm.fsprg(306));
      string[] settingDataPaths = new string[managementObjectArray.Length];
      for (int index = 0; index < settingDataPaths.Length; ++index)
        settingDataPaths[index] = managementObjectArray[index].Path.Path;
      // The array has 200 slots. Slots 0 to 199 hold their own index, except slots 5, 6 and 7,
      // which stay 0. The ushort cast does not change any value below 200.
      uint[] requestedInformation = new uint[200];
      for (int index = 0; index < 200; ++index)
      {
        if (index != 5 && index != 6 && index != 7)
          requestedInformation[index] = (ushort) index;
      }
      inParams[omvgm.fsprg(296)] = settingDataPaths;
      inParams[omvgm.fsprg(284)] = requestedInformation;
      // The method is invoked with the single settings path and the requested-information codes.
      // Its return code is then checked before any output is read.
      ManagementBaseObject outParams = managementService.InvokeMethod(omvgm.fsprg(306), inParams, null);
      VM_SummaryInformation summaryInformation = new VM_SummaryInformation();
      // The entry's Name is always the path passed in, not a name read from the reply.
      summaryInformation.Name = vmNameFilter;
      if ((uint) outParams[omvgm.fsprg(265)] == 0U)
      {
        // Each returned object is scanned property by property. Only the property names listed
        // below are copied, and each matching branch reads its own value again from the object by
        // name.
        foreach (ManagementBaseObject summaryObject in (ManagementBaseObject[]) outParams[omvgm.fsprg(509)])
        {
          foreach (PropertyData propertyData in summaryObject.Properties)
          {
            string memberName = propertyData.Name;
            if (memberName == null)
              continue;
            if (memberName == omvgm.fsprg(91))
            {
              summaryInformation.AvailableMemoryBuffer = summaryObject[omvgm.fsprg(91)] == null ? 0L : long.Parse(summaryObject[omvgm.fsprg(91)]?.ToString() ?? "");
            }
            else if (memberName == omvgm.fsprg(477))
            {
              // A value that is not a 25-character string becomes DateTime.MinValue instead of
              // throwing.
              summaryInformation.CreationTime = new DateTime?(ConvertDmtfDateTime(summaryObject[omvgm.fsprg(477)]));
            }
            else if (memberName == omvgm.fsprg(192))
            {
              summaryInformation.GuestOperatingSystem = summaryObject[omvgm.fsprg(192)]?.ToString() ?? "";
            }
            else if (memberName == omvgm.fsprg(1916))
            {
              // A null heartbeat becomes "". A non-numeric one throws from int.Parse, and that
              // exception reaches the outer catch, which discards the whole entry.
              summaryInformation.Heartbeat = summaryObject[omvgm.fsprg(1916)] == null ? "" : GetHeartbeatText(int.Parse(summaryObject[omvgm.fsprg(1916)]?.ToString() ?? ""));
            }
            else if (memberName == omvgm.fsprg(1834))
            {
              // Usage and availability are both read straight from the reply object, not from
              // summaryInformation.MemoryUsage, so the result does not depend on which property
              // the loop meets first. The formula and the int.MaxValue exclusion are the same as
              // in the query-based readers.
              long memoryDemand = 0L;
              try
              {
                long memoryUsage = long.Parse(summaryObject[omvgm.fsprg(251)]?.ToString() ?? "");
                long memoryAvailable = long.Parse(summaryObject[omvgm.fsprg(1834)]?.ToString() ?? "");
                if (memoryAvailable != int.MaxValue)
                  memoryDemand = memoryUsage * (100L - memoryAvailable) / 100L;
              }
              catch
              {
              }
              summaryInformation.MemoryDemand = memoryDemand;
            }
            else if (memberName == omvgm.fsprg(1802))
            {
              summaryInformation.MemorySpansPhysicalNumaNodes = summaryObject[omvgm.fsprg(1802)] != null && bool.Parse(summaryObject[omvgm.fsprg(1802)]?.ToString() ?? "");
            }
            else if (memberName == omvgm.fsprg(251))
            {
              summaryInformation.MemoryUsage = summaryObject[omvgm.fsprg(251)] == null ? 0L : long.Parse(summaryObject[omvgm.fsprg(251)]?.ToString() ?? "");
            }
            else if (memberName == omvgm.fsprg(2004))
            {
              string notes = summaryObject[omvgm.fsprg(2004)]?.ToString() ?? "";
              notes = notes.Replace(omvgm.fsprg(1555), omvgm.fsprg(1566));
              summaryInformation.Notes = notes;
            }
            else if (memberName == omvgm.fsprg(1926))
            {
              summaryInformation.ProcessorLoad = summaryObject[omvgm.fsprg(1926)] == null ? (ushort)0 : ushort.Parse(summaryObject[omvgm.fsprg(1926)]?.ToString() ?? "");
            }
            else if (memberName == omvgm.fsprg(189))
            {
              // A null value casts to null. A value of another type throws to the outer catch.
              summaryInformation.ProcessorLoadHistory = (ushort[]) summaryObject[omvgm.fsprg(189)];
            }
            else if (memberName == omvgm.fsprg(23))
            {
              summaryInformation.Version = summaryObject[omvgm.fsprg(23)]?.ToString() ?? "";
            }
          }
        }
      }
      else
        Console.WriteLine(omvgm.fsprg(1561));
      // On a non-zero return code, the console message is written and the entry is still added,
      // holding only its Name.
      inParams.Dispose();
      outParams.Dispose();
      vmSummaryInformationList.Add(summaryInformation);
    }
    catch (Exception ex)
    {
      // Because the entry is added only at the end of the try block, any exception leaves the
      // returned list empty.
      lastErrorMessage = omvgm.fsprg(1751) + ex;
    }
    return vmSummaryInformationList;
  }

  /// <summary>
  /// This works like GetSummaryInformationCim, over System.Management, with per-field try blocks,
  /// the same name cutting and the same memory-demand formula. It runs only on Windows.
  /// </summary>
  public static List<VM_SummaryInformation> GetSummaryInformationWmi(
    HyperVData data,
    DraroTecRequest request,
    string vmNameFilter,
    out string lastErrorMessage)
  {
    if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
      throw new PlatformNotSupportedException();
    lastErrorMessage = "";
    string queryText = SummaryQuery;
    List<VM_SummaryInformation> vmSummaryInformationList = new List<VM_SummaryInformation>();
    try
    {
      if (!string.IsNullOrEmpty(vmNameFilter))
        queryText = queryText + omvgm.fsprg(1697) + EscapeWql(vmNameFilter) + omvgm.fsprg(1671);
      ManagementScope scope = WmiHelper.GetManagementScope(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? V2Namespace : V1Namespace);
      ObjectQuery query = new ObjectQuery(queryText);
      using (ManagementObjectSearcher managementObjectSearcher = WmiHelper.GetSearcher(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? V2Namespace : V1Namespace, scope, query))
      {
        using (ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get())
        {
          foreach (ManagementObject current in managementObjectCollection)
          {
            string name = "";
            try
            {
              // The name is cut from the trimmed path in the same way as in the CIM twin: one
              // constant substring is removed and the text up to the first backslash is kept.
              string path = current[omvgm.fsprg(1665)] == null ? string.Empty : current[omvgm.fsprg(1665)].ToString()!.Trim();
              path = path.Replace(omvgm.fsprg(1396), "");
              name = path.Split('\\')[0];
            }
            catch
            {
            }
            DateTime? creationTime = new DateTime?();
            try
            {
              creationTime = current[omvgm.fsprg(1407)] != null ? new DateTime?(ConvertDmtfDateTime(current[omvgm.fsprg(1407)])) : new DateTime?();
            }
            catch
            {
            }
            string version = "";
            try
            {
              version = current[omvgm.fsprg(1388)] == null ? string.Empty : current[omvgm.fsprg(1388)].ToString()!.Trim();
            }
            catch
            {
            }
            string guestOperatingSystem = "";
            try
            {
              guestOperatingSystem = current[omvgm.fsprg(1364)] == null ? string.Empty : current[omvgm.fsprg(1364)].ToString()!.Trim();
            }
            catch
            {
            }
            string subType = "";
            try
            {
              subType = current[omvgm.fsprg(1345)] == null ? string.Empty : current[omvgm.fsprg(1345)].ToString()!.Split(':')[3];
            }
            catch
            {
            }
            string notes = "";
            try
            {
              // Unlike the CIM twin, the notes text is stored as read, with no replacement.
              notes = current[omvgm.fsprg(1342)]?.ToString() ?? "";
            }
            catch
            {
            }
            ushort processorLoad = 0;
            try
            {
              processorLoad = ushort.Parse(current[omvgm.fsprg(1316)].ToString()!);
            }
            catch
            {
            }
            ushort[]? processorLoadHistory = null;
            try
            {
              processorLoadHistory = (ushort[]) current[omvgm.fsprg(1322)];
            }
            catch
            {
            }
            string heartbeat = "";
            try
            {
              string value = current[omvgm.fsprg(1287)]?.ToString() ?? "";
              heartbeat = GetHeartbeatText(int.Parse(value));
            }
            catch
            {
              heartbeat = current[omvgm.fsprg(1287)]?.ToString() ?? "";
            }
            int availableMemoryBuffer = 0;
            try
            {
              availableMemoryBuffer = int.Parse(current[omvgm.fsprg(1289)]?.ToString() ?? "");
            }
            catch
            {
            }
            bool spansNumaNodes = false;
            try
            {
              spansNumaNodes = bool.Parse(current[omvgm.fsprg(1511)]?.ToString() ?? "");
            }
            catch
            {
            }
            long memoryUsage = 0;
            try
            {
              memoryUsage = long.Parse(current[omvgm.fsprg(1476)]?.ToString() ?? "");
            }
            catch
            {
            }
            long memoryDemand = 0;
            try
            {
              // The availability is parsed as an int and widened. When it equals int.MaxValue, the
              // demand stays 0.
              long memoryAvailable = int.Parse(current[omvgm.fsprg(1480)]?.ToString() ?? "");
              if (memoryAvailable != int.MaxValue)
                memoryDemand = memoryUsage * (100L - memoryAvailable) / 100L;
            }
            catch
            {
            }
            VM_SummaryInformation summaryInformation = new VM_SummaryInformation
            {
              Name = name,
              CreationTime = creationTime,
              Version = version,
              GuestOperatingSystem = guestOperatingSystem,
              VirtualSystemSubType = subType,
              Notes = notes,
              ProcessorLoad = processorLoad,
              ProcessorLoadHistory = processorLoadHistory,
              Heartbeat = heartbeat,
              MemoryDemand = memoryDemand,
              AvailableMemoryBuffer = availableMemoryBuffer,
              MemoryUsage = memoryUsage,
              MemorySpansPhysicalNumaNodes = spansNumaNodes
            };
            vmSummaryInformationList.Add(summaryInformation);
          }
          // As in GetInstancesWmi, the collection and searcher are disposed early, inside empty
          // catch blocks, before their using statements dispose them again.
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
          managementObjectSearcher.Dispose();
        }
        catch
        {
        }
      }
    }
    catch (Exception ex)
    {
      lastErrorMessage = omvgm.fsprg(1464) + ex;
    }
    return vmSummaryInformationList;
  }

  /// <summary>
  /// Codes 2, 6, 12 and 13 each map to their own text. Every other code, including negative ones,
  /// maps to one shared default text.
  /// </summary>
  private static string GetHeartbeatText(int status)
  {
    switch (status)
    {
      case 2:
        return omvgm.fsprg(1420);
      case 6:
        return omvgm.fsprg(1419);
      case 12:
        return omvgm.fsprg(1149);
      case 13:
        return omvgm.fsprg(1133);
      default:
        return omvgm.fsprg(1093);
    }
  }

  /// <summary>
  /// The transport is chosen the same way as in GetInstances: an ordinal match against a constant,
  /// or ForceWmi, selects WMI.
  /// </summary>
  public static List<VM_NetworkInformation> GetNetworkInformation(
    HyperVData data,
    DraroTecRequest request,
    string vmName,
    string transportMode)
  {
    if (string.Equals(transportMode, omvgm.fsprg(1101)) || WmiHelper.ForceWmi())
      return GetNetworkInformationWmi(data, request, vmName);
    return GetNetworkInformationCim(data, request, vmName);
  }

  public static List<VM_NetworkInformation> GetNetworkInformationWmi(
    HyperVData data,
    DraroTecRequest request,
    string vmName)
  {
    if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
      throw new PlatformNotSupportedException();
    // name is declared outside the loop, but every row that gets past the filter assigns it again
    // before it is used.
    List<VM_NetworkInformation> networkInformationList = new List<VM_NetworkInformation>();
    string name = "";
    ManagementScope scope = WmiHelper.GetManagementScope(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? V2Namespace : V1Namespace);
    ObjectQuery query = new ObjectQuery(NetworkAdapterQuery);
    using (ManagementObjectSearcher managementObjectSearcher = WmiHelper.GetSearcher(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? V2Namespace : V1Namespace, scope, query))
    {
      using (ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get())
      {
        foreach (ManagementObject current in managementObjectCollection)
        {
          try
          {
            // The instance id has one constant substring removed and is cut at the first backslash
            // to get the system name. If reading it fails, the row is skipped.
            string instanceId = (current[omvgm.fsprg(1097)]?.ToString() ?? "").Replace(omvgm.fsprg(1084), "");
            name = instanceId.Split('\\')[0];
            // Unlike the instance readers, this filter is an exact, case-sensitive comparison with
            // no trimming. An empty vmName keeps every adapter row.
            if (!string.IsNullOrEmpty(vmName) && name != vmName)
              continue;
          }
          catch
          {
            continue;
          }
          // All four address lists are joined with this one separator. A null array gives an empty
          // string, and a value that is not a string array is ignored by the catch.
          string separator = omvgm.fsprg(1044);
          string ipAddresses = "";
          try
          {
            string[] values = (string[]) current[omvgm.fsprg(1046)];
            if (values != null)
              ipAddresses = string.Join(separator, values);
          }
          catch
          {
          }
          string subnets = "";
          try
          {
            string[] values = (string[]) current[omvgm.fsprg(1030)];
            if (values != null)
              subnets = string.Join(separator, values);
          }
          catch
          {
          }
          string defaultGateways = "";
          try
          {
            string[] values = (string[]) current[omvgm.fsprg(1033)];
            if (values != null)
              defaultGateways = string.Join(separator, values);
          }
          catch
          {
          }
          string dnsServers = "";
          try
          {
            string[] values = (string[]) current[omvgm.fsprg(1277)];
            if (values != null)
              dnsServers = string.Join(separator, values);
          }
          catch
          {
          }
          bool dhcpEnabled = false;
          try
          {
            // A missing value parses as "", which throws, so DHCP is reported as false.
            dhcpEnabled = bool.Parse(current[omvgm.fsprg(1253)]?.ToString() ?? "");
          }
          catch
          {
          }
          VM_NetworkInformation networkInformation = new VM_NetworkInformation
          {
            IPAddresses = ipAddresses,
            DhcpEnabled = dhcpEnabled,
            Subnets = subnets,
            VmName = name,
            DefaultGateways = defaultGateways,
            DnsServers = dnsServers
          };
          networkInformationList.Add(networkInformation);
        }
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
        managementObjectSearcher.Dispose();
      }
      catch
      {
      }
      // The list is returned inside the using block, after the explicit disposals above. Each
      // adapter row becomes one entry, so one system may appear several times.
      return networkInformationList;
    }
  }

  /// <summary>
  /// This is the CIM twin of GetNetworkInformationWmi, with the same name cutting, case-sensitive
  /// filter, separator joining and defaults. It has no platform check.
  /// </summary>
  public static List<VM_NetworkInformation> GetNetworkInformationCim(
    HyperVData data,
    DraroTecRequest request,
    string vmName)
  {
    List<VM_NetworkInformation> networkInformationList = new List<VM_NetworkInformation>();
    string name = "";
    string nameSpace = WmiHelper.GetNamespacePath(data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? V2Namespace : V1Namespace, WmiHelper.GetHostName(request));
    CimSession session = WmiHelper.GetCimSession(request);
    foreach (CimInstance instance in WmiHelper.QueryInstances(session, nameSpace, NetworkAdapterQuery))
    {
      CimKeyedCollection<CimProperty> properties = instance.CimInstanceProperties;
      try
      {
        // A failed id read skips the row, the same as on the WMI path.
        string instanceId = (properties[omvgm.fsprg(1257)].Value?.ToString() ?? "").Replace(omvgm.fsprg(1244), "");
        name = instanceId.Split('\\')[0];
        if (!string.IsNullOrEmpty(vmName) && name != vmName)
          continue;
      }
      catch
      {
        continue;
      }
      string separator = omvgm.fsprg(1204);
      string ipAddresses = "";
      try
      {
        string[] values = (string[]) properties[omvgm.fsprg(1206)].Value;
        if (values != null)
          ipAddresses = string.Join(separator, values);
      }
      catch
      {
      }
      string subnets = "";
      try
      {
        string[] values = (string[]) properties[omvgm.fsprg(1190)].Value;
        if (values != null)
          subnets = string.Join(separator, values);
      }
      catch
      {
      }
      string defaultGateways = "";
      try
      {
        string[] values = (string[]) properties[omvgm.fsprg(1193)].Value;
        if (values != null)
          defaultGateways = string.Join(separator, values);
      }
      catch
      {
      }
      string dnsServers = "";
      try
      {
        string[] values = (string[]) properties[omvgm.fsprg(1181)].Value;
        if (values != null)
          dnsServers = string.Join(separator, values);
      }
      catch
      {
      }
      bool dhcpEnabled = false;
      try
      {
        dhcpEnabled = bool.Parse(properties[omvgm.fsprg(1157)].Value?.ToString() ?? "");
      }
      catch
      {
      }
      VM_NetworkInformation networkInformation = new VM_NetworkInformation
      {
        IPAddresses = ipAddresses,
        DhcpEnabled = dhcpEnabled,
        Subnets = subnets,
        VmName = name,
        DefaultGateways = defaultGateways,
        DnsServers = dnsServers
      };
      networkInformationList.Add(networkInformation);
    }
    return networkInformationList;
  }

  /// <summary>
  /// This is a linear search that compares Name with ordinal ==. With duplicate names the first
  /// entry wins, and with no match it returns null.
  /// </summary>
  private static VM_SummaryInformation? FindSummary(
    List<VM_SummaryInformation> existingSummaries,
    string name)
  {
    foreach (VM_SummaryInformation existingSummary in existingSummaries)
    {
      if (existingSummary.Name == name)
        return existingSummary;
    }
    return null;
  }

  /// <summary>
  /// The summaries are changed in place. They must come from GetSummaryInformation, because the
  /// memory status below reads AvailableMemoryBuffer and MemorySpansPhysicalNumaNodes from them.
  /// </summary>
  public static void UpdateMemoryInformation(
    string mode,
    HyperVData data,
    DraroTecRequest request,
    List<VM_SummaryInformation> summaries)
  {
    if (string.Equals(mode, omvgm.fsprg(1161)) || WmiHelper.ForceWmi())
    {
      UpdateMemoryInformationWmi(data, request, summaries);
    }
    else
    {
      UpdateMemoryInformationCim(data, request, summaries);
    }
  }

  public static void UpdateMemoryInformationWmi(
    HyperVData data,
    DraroTecRequest request,
    List<VM_SummaryInformation> summaries)
  {
    if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
      throw new PlatformNotSupportedException();
    // summary is declared outside the loop, but every row that reaches the field reads has
    // assigned it a non-null match just before.
    VM_SummaryInformation? summary = null;
    ManagementScope scope = WmiHelper.GetManagementScope(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? V2Namespace : V1Namespace);
    ObjectQuery query = new ObjectQuery(omvgm.fsprg(2933));
    using (ManagementObjectSearcher managementObjectSearcher = WmiHelper.GetSearcher(request, data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? V2Namespace : V1Namespace, scope, query))
    {
      using (ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get())
      {
        foreach (ManagementObject current in managementObjectCollection)
        {
          string name = "";
          try
          {
            string instanceId = current[omvgm.fsprg(2817)]?.ToString() ?? "";
            // The name is the instance id cut at the first backslash, with one constant substring
            // removed after the cut. Rows whose name equals a constant, or that match no summary,
            // are skipped.
            name = instanceId.Split('\\')[0].Replace(omvgm.fsprg(3060), "");
            if (name == omvgm.fsprg(3071))
              continue;
            summary = FindSummary(summaries, name);
            if (summary == null)
              continue;
          }
          catch
          {
            continue;
          }
          long startupMemory = 0L;
          try
          {
            // Each memory field is written to the summary only when its parse succeeds. Otherwise
            // the summary keeps its earlier value.
            startupMemory = long.Parse(current[omvgm.fsprg(3042)] == null ? string.Empty : current[omvgm.fsprg(3042)].ToString()!.Trim());
            summary.StartupMemory = startupMemory;
          }
          catch
          {
          }
          bool dynamicMemoryEnabled = false;
          try
          {
            // If this parse fails, dynamicMemoryEnabled stays false, and the status logic below
            // takes the non-dynamic branch.
            dynamicMemoryEnabled = bool.Parse(current[omvgm.fsprg(3026)].ToString()!);
            summary.DynamicMemoryEnabled = dynamicMemoryEnabled;
          }
          catch
          {
          }
          long minimumMemory = 0L;
          try
          {
            minimumMemory = long.Parse(current[omvgm.fsprg(3023)] == null ? string.Empty : current[omvgm.fsprg(3023)].ToString()!.Trim());
            summary.MinimumMemory = minimumMemory;
          }
          catch
          {
          }
          long maximumMemory = 0L;
          try
          {
            maximumMemory = long.Parse(current[omvgm.fsprg(2995)] == null ? string.Empty : current[omvgm.fsprg(2995)].ToString()!.Trim());
            summary.MaximumMemory = maximumMemory;
          }
          catch
          {
          }
          // The status is worked out in this order: dynamic memory with the constant-named flag
          // set, then dynamic memory judged by the buffer, then NUMA spanning with dynamic memory
          // off. If none applies, the status is an empty string.
          try
          {
            string memoryStatus = "";
            if (dynamicMemoryEnabled)
            {
              // A missing flag parses as "" and throws. The catch then leaves MemoryStatus
              // unchanged for this row.
              bool flag = bool.Parse(current[omvgm.fsprg(3001)]?.ToString() ?? "");
              if (flag)
              {
                memoryStatus = omvgm.fsprg(2984);
              }
              else if (summary != null)
              {
                // The buffer comes from the earlier summary pass. int.MaxValue leaves the status
                // empty, below 0 picks one text, above 80 another, and 0 to 80 a third. For
                // example, 90, 50 and -5 each give a different text.
                long memoryBuffer = summary.AvailableMemoryBuffer;
                if (memoryBuffer != int.MaxValue)
                  memoryStatus = memoryBuffer >= 0L ? (memoryBuffer > 80L ? omvgm.fsprg(2971) : omvgm.fsprg(2975)) : omvgm.fsprg(2967);
              }
            }
            else if (summary != null && summary.MemorySpansPhysicalNumaNodes)
            {
              // This branch applies only when dynamic memory is off or could not be read, and the
              // summary says memory spans physical NUMA nodes.
              memoryStatus = omvgm.fsprg(2950);
            }
            // The status is assigned on every path that reaches this point, so an earlier value is
            // replaced, even with an empty string.
            summary!.MemoryStatus = memoryStatus;
          }
          catch (Exception)
          {
          }
        }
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
        managementObjectSearcher.Dispose();
      }
      catch
      {
      }
    }
  }

  /// <summary>
  /// This is the CIM twin of UpdateMemoryInformationWmi. It matches names the same way and uses the
  /// same thresholds, but it trims property text before parsing. It has no platform check.
  /// </summary>
  public static void UpdateMemoryInformationCim(
    HyperVData data,
    DraroTecRequest request,
    List<VM_SummaryInformation> summaries)
  {
    VM_SummaryInformation? summary = null;
    string nameSpace = WmiHelper.GetNamespacePath(data.NamespaceVersion == HyperVData.NamespaceVersions.V2 ? V2Namespace : V1Namespace, WmiHelper.GetHostName(request));
    CimSession session = WmiHelper.GetCimSession(request);
    foreach (CimInstance instance in WmiHelper.QueryInstances(session, nameSpace, omvgm.fsprg(2959)))
    {
      CimKeyedCollection<CimProperty> properties = instance.CimInstanceProperties;
      string name = "";
      try
      {
        string instanceId = properties[omvgm.fsprg(2587)].Value == null ? string.Empty : properties[omvgm.fsprg(2587)].Value.ToString()!.Trim();
        // The name is cut at the first backslash and then has one constant substring removed, in
        // the same order as the WMI twin.
        name = instanceId.Split('\\')[0].Replace(omvgm.fsprg(2574), "");
        if (name == omvgm.fsprg(2801))
          continue;
        summary = FindSummary(summaries, name);
        if (summary == null)
          continue;
      }
      catch
      {
        continue;
      }
      long startupMemory = 0L;
      try
      {
        startupMemory = long.Parse(properties[omvgm.fsprg(2788)].Value == null ? string.Empty : properties[omvgm.fsprg(2788)].Value.ToString()!.Trim());
        summary.StartupMemory = startupMemory;
      }
      catch
      {
      }
      bool dynamicMemoryEnabled = false;
      try
      {
        // A null value becomes "", which fails bool.Parse and leaves dynamic memory off for the
        // status logic.
        dynamicMemoryEnabled = bool.Parse(properties[omvgm.fsprg(2772)].Value == null ? string.Empty : properties[omvgm.fsprg(2772)].Value.ToString()!.Trim());
        summary.DynamicMemoryEnabled = dynamicMemoryEnabled;
      }
      catch
      {
      }
      long minimumMemory = 0L;
      try
      {
        minimumMemory = long.Parse(properties[omvgm.fsprg(2753)].Value == null ? string.Empty : properties[omvgm.fsprg(2753)].Value.ToString()!.Trim());
        summary.MinimumMemory = minimumMemory;
      }
      catch
      {
      }
      long maximumMemory = 0L;
      try
      {
        maximumMemory = long.Parse(properties[omvgm.fsprg(2741)].Value == null ? string.Empty : properties[omvgm.fsprg(2741)].Value.ToString()!.Trim());
        summary.MaximumMemory = maximumMemory;
      }
      catch
      {
      }
      try
      {
        string memoryStatus = "";
        if (dynamicMemoryEnabled)
        {
          // A missing flag throws from bool.Parse, and the catch leaves MemoryStatus unchanged.
          bool flag = bool.Parse(properties[omvgm.fsprg(2739)].Value == null ? string.Empty : properties[omvgm.fsprg(2739)].Value.ToString()!.Trim());
          if (flag)
          {
            memoryStatus = omvgm.fsprg(2722);
          }
          else if (summary != null)
          {
            // The int.MaxValue, below-0 and above-80 thresholds are the same as on the WMI path.
            long memoryBuffer = summary.AvailableMemoryBuffer;
            if (memoryBuffer != int.MaxValue)
              memoryStatus = memoryBuffer >= 0L ? (memoryBuffer > 80L ? omvgm.fsprg(2717) : omvgm.fsprg(2705)) : omvgm.fsprg(2729);
          }
        }
        else if (summary != null && summary.MemorySpansPhysicalNumaNodes)
        {
          memoryStatus = omvgm.fsprg(2712);
        }
        summary!.MemoryStatus = memoryStatus;
      }
      catch (Exception)
      {
      }
    }
  }

  /// <summary>
  /// This fills names and states as parallel lists, so names[i] pairs with states[i]. Pairs are
  /// added only when both values are non-empty. A null response adds nothing.
  /// </summary>
  private static void ParseKvpItems(string[] response, List<string> names, List<string> states)
  {
    if (response == null)
      return;
    // The loop stops one short of the end, so the final element of the response array is never
    // read.
    for (int index = 0; index < response.Length - 1; ++index)
    {
      XmlDocument xmlDocument = new XmlDocument();
      xmlDocument.LoadXml(response[index] ?? "");
      // The first constant XPath selects the state node. If it is absent, the item is skipped.
      XmlNode? xmlNode = xmlDocument.SelectSingleNode(omvgm.fsprg(2689));
      if (xmlNode != null)
      {
        string? str = "";
        // The state is taken only when the node has exactly one child. An element child has a null
        // Value, so the item is skipped in that case as well.
        if (xmlNode.ChildNodes.Count == 1)
          str = xmlNode.ChildNodes[0]!.Value;
        if (!string.IsNullOrEmpty(str))
        {
          // The name node comes from a second constant XPath. If that node is absent, the
          // null-forgiving dereference throws out of this method.
          string innerText = xmlDocument.SelectSingleNode(omvgm.fsprg(2400))!.InnerText;
          if (!string.IsNullOrEmpty(innerText))
          {
            names.Add(innerText);
            states.Add(str);
          }
        }
      }
    }
  }

  private string GetEmptyValue()
  {
    return "";
  }

  /// <summary>
  /// Codes 0 to 10 and several codes from 32768 upward map to text. 9 and 32768 share one text, and
  /// so do 10 and 32770. Any other code, such as 32772, is returned as its decimal digits, "32772".
  /// </summary>
  private static string GetStateText(ushort vmState)
  {
    string state = string.Empty;
    switch (vmState)
    {
      case 0:
        state = omvgm.fsprg(2375);
        break;
      case 1:
        state = omvgm.fsprg(2383);
        break;
      case 2:
        state = omvgm.fsprg(2357);
        break;
      case 3:
        state = omvgm.fsprg(2365);
        break;
      case 4:
        state = omvgm.fsprg(2361);
        break;
      case 5:
        state = omvgm.fsprg(2351);
        break;
      case 6:
        state = omvgm.fsprg(2334);
        break;
      case 7:
        state = omvgm.fsprg(2308);
        break;
      case 8:
        state = omvgm.fsprg(2316);
        break;
      case 9:
        state = omvgm.fsprg(2549);
        break;
      case 10:
        state = omvgm.fsprg(2556);
        break;
      case 32768:
        state = omvgm.fsprg(2549);
        break;
      case 32769:
        state = omvgm.fsprg(2533);
        break;
      case 32770:
        state = omvgm.fsprg(2556);
        break;
      case 32771:
        state = omvgm.fsprg(2543);
        break;
      case 32773:
        state = omvgm.fsprg(2524);
        break;
      case 32774:
        state = omvgm.fsprg(2523);
        break;
      case 32776:
        state = omvgm.fsprg(2508);
        break;
      case 32777:
        state = omvgm.fsprg(2484);
        break;
      default:
        state = vmState.ToString();
        break;
    }
    return state;
  }

  /// <summary>
  /// Only codes 5, 20 and 25 have text. Any other code is returned as its decimal digits.
  /// </summary>
  private static string GetHealthStateText(ushort vmHealthState)
  {
    string healthState = "";
    switch (vmHealthState)
    {
      case 5:
        healthState = omvgm.fsprg(2493);
        break;
      case 20:
        healthState = omvgm.fsprg(2488);
        break;
      case 25:
        healthState = omvgm.fsprg(2478);
        break;
      default:
        healthState = vmHealthState.ToString();
        break;
    }
    return healthState;
  }

  /// <summary>
  /// The first element gives the base text, and an unlisted first code gives an empty base. The
  /// second element's text is appended only when there are at least two elements and the first is
  /// not 2.
  /// </summary>
  private static string GetOperationalStatusText(ushort[] operationalStatus)
  {
    string status = string.Empty;
    if (operationalStatus.Length == 0)
      return status;
    switch (operationalStatus[0])
    {
      case 2:
        status = omvgm.fsprg(2463);
        break;
      case 3:
        status = omvgm.fsprg(2458);
        break;
      case 5:
        status = omvgm.fsprg(2435);
        break;
      case 10:
        status = omvgm.fsprg(2174);
        break;
      case 11:
        status = omvgm.fsprg(2150);
        break;
      case 15:
        status = omvgm.fsprg(2153);
        break;
    }
    // For example, [2, 32768] returns just the text for 2, while [3, 32770] returns the text for 3
    // followed by the text for 32770.
    if (operationalStatus.Length == 1 || operationalStatus[0] == 2)
      return status;
    switch (operationalStatus[1])
    {
      case 32768:
        status = status + omvgm.fsprg(2129);
        break;
      case 32769:
        status = status + omvgm.fsprg(2126);
        break;
      case 32770:
        status = status + omvgm.fsprg(2107);
        break;
      case 32771:
        status = status + omvgm.fsprg(2064);
        break;
      case 32772:
        status = status + omvgm.fsprg(2060);
        break;
      case 32773:
        status = status + omvgm.fsprg(2301);
        break;
      case 32774:
        status = status + omvgm.fsprg(2258);
        break;
    }
    return status;
  }

  /// <summary>
  /// Only a boxed DateTime is converted. Null or any other type gives DateTime.MinValue.
  /// </summary>
  private static DateTime ConvertCimDateTime(object value)
  {
    if (value == null)
      return DateTime.MinValue;
    DateTime? cimValue = value as DateTime?;
    if (!cimValue.HasValue)
      return DateTime.MinValue;
    DateTime dateTime = cimValue.Value;
    // ToUniversalTime treats a value of Local or Unspecified kind as local time on this machine. A
    // Utc value is returned unchanged.
    return dateTime.ToUniversalTime();
  }

  /// <summary>
  /// This parses a 25-character DMTF datetime string by fixed offsets: year 0-3, month 4-5, day
  /// 6-7, hour 8-9, minute 10-11, second 12-13 and milliseconds 15-17. Character 14 and characters
  /// 18 onward, including the offset, are not read.
  /// </summary>
  private static DateTime ConvertDmtfDateTime(object value)
  {
    // These defaults are used when a field equals its constant placeholder: the current local
    // year, month 1, day 1 and zero for the rest.
    int year = DateTime.Now.Year;
    int month = 1;
    int day = 1;
    int hour = 0;
    int minute = 0;
    int second = 0;
    int millisecond = 0;
    if (value == null)
      return DateTime.MinValue;
    string? s = value as string;
    if (string.Empty == s || s == null)
      return DateTime.MinValue;
    // Null, a non-string, an empty string or any length other than 25 returns DateTime.MinValue
    // instead of throwing.
    if (s.Length != 25)
      return DateTime.MinValue;
    string part = s.Substring(0, 4);
    if (omvgm.fsprg(2231) != part)
      year = int.Parse(part);
    part = s.Substring(4, 2);
    if (omvgm.fsprg(2236) != part)
      month = int.Parse(part);
    part = s.Substring(6, 2);
    if (omvgm.fsprg(2236) != part)
      day = int.Parse(part);
    part = s.Substring(8, 2);
    if (omvgm.fsprg(2236) != part)
      hour = int.Parse(part);
    part = s.Substring(10, 2);
    if (omvgm.fsprg(2236) != part)
      minute = int.Parse(part);
    part = s.Substring(12, 2);
    if (omvgm.fsprg(2236) != part)
      second = int.Parse(part);
    // Only the first three fraction digits are read, so sub-millisecond precision is dropped.
    part = s.Substring(15, 3);
    if (omvgm.fsprg(2239) != part)
      millisecond = int.Parse(part);
    // The DateTime constructor throws ArgumentOutOfRangeException for values such as month 13 or
    // hour 24. The resulting Unspecified value is treated as local time when it is converted to
    // UTC.
    DateTime dateTime = new DateTime(year, month, day, hour, minute, second, millisecond);
    return dateTime.ToUniversalTime();
  }

  /// <summary>
  /// This returns the first object linked to the given path through constant association and result
  /// class names, or null if none exist. It is Windows-only.
  /// </summary>
  private static ManagementObject? GetFirstRelatedObject(string path, ManagementScope scope)
  {
    if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
      throw new PlatformNotSupportedException();
    ManagementObject source = WmiHelper.GetObject(path, scope);
    ManagementObjectCollection relatedObjects = source.GetRelated(omvgm.fsprg(2235), omvgm.fsprg(2201), null, null, omvgm.fsprg(3954), omvgm.fsprg(3942), false, null);
    ManagementObject? managementObject = null;
    // The loop ends after its first item, so only the first related object the enumeration yields
    // is used.
    foreach (ManagementObject current in relatedObjects)
    {
      managementObject = current;
      break;
    }
    return managementObject;
  }

  private static string EscapeWql(string value)
  {
    // Backslashes are doubled first, so the backslashes added later to escape quotes are not
    // doubled again. For example, a\b becomes a\\b and a'b becomes a\'b.
    return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
  }
}
