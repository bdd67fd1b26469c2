/*
 * Collects virtual machine data from a management namespace, either through WMI with
 * System.Management or through CIM sessions from Microsoft.Management.Infrastructure. Each public
 * dispatcher sends the call to its _wmi variant on Windows or when mode matches a key, and to its
 * _mi variant otherwise. Both variants run the same query on the namespace chosen by
 * hypervData.namespaceVersion and turn raw properties into entries through the shared text and
 * date converters. Instances are appended to hypervData.Instances, while summaries and network
 * adapters come back as lists. enumerateMemorySettings needs a summary list from an earlier
 * summary call, because it writes memory fields into those entries, matched by name.
 */
using Microsoft.Management.Infrastructure;
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Module.Helper;
using System;
using System.Collections.Generic;
using System.Management;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    internal class HyperVHelper
    {
		/// <summary>
		/// nameSpaceV2 is used whenever hypervData.namespaceVersion is V2, and nameSpace otherwise;
		/// every query method below makes that same choice.
		/// </summary>
		private static readonly string nameSpace = dnatm.dgpwn(3377);
		private static readonly string nameSpaceV2 = dnatm.dgpwn(3253);
		/// <summary>
		/// Query texts for the instance, summary and network enumerations; the summary query gets
		/// extra text appended when a name filter is given.
		/// </summary>
		private static readonly string instanceQuery = dnatm.dgpwn(3222);
		private static readonly string summaryQuery = dnatm.dgpwn(3495);
		private static readonly string networkQuery = dnatm.dgpwn(3375);

		/// <summary>
		/// Returns the count from the chosen variant. On Windows the WMI variant always runs,
		/// whatever mode is. Elsewhere, mode equal to the key also selects that variant, which then
		/// throws PlatformNotSupportedException.
		/// </summary>
		public static int enumerateInstances(HyperVData hypervData, DraroTecRequest request, string name, string mode, int limit)
        {
            if (mode == dnatm.dgpwn(10073) || OperatingSystem.IsWindows())
            {
                return enumerateInstances_wmi(hypervData, request, name, limit);
            }
            else
            {
                return enumerateInstances_mi(hypervData, request, name, limit);
            }
        }

		/// <summary>
		/// Appends one HyperVInstanceEntry per matching row to hypervData.Instances and returns
		/// amount, which counts rows passed over by Offset plus rows added. Rows dropped by the
		/// name checks are counted in neither amount nor taken. Example: with Offset 2, limit 3 and
		/// ten matching rows, two rows are skipped (amount 2), three are added (amount 5), and the
		/// loop breaks on the sixth row, returning 5.
		/// </summary>
		public static int enumerateInstances_mi(HyperVData hypervData, DraroTecRequest request, string name, int limit)
		{
			CimSession cimSession;
			IEnumerable<CimInstance> instances;
			int taken = 0;
			int amount = 0;

			// Builds the namespace path for request.ComputerName, so the query targets that host
			// through the session taken from the request.
			string cimNamespace = CimManager.getNamespacePath(hypervData.namespaceVersion == HyperVData.NamespaceVersions.V2 ? nameSpaceV2 : nameSpace, request.ComputerName);
			cimSession = request.rR_GetCimSession();
			instances = CimManager.queryInstances(cimSession, cimNamespace, instanceQuery);
			string elementName = string.Empty;
			foreach (CimInstance item in instances)
			{
				// Offset is applied to raw rows before any filter, so rows later rejected by name
				// still use up the offset.
				if (request.Offset != 0 && amount < request.Offset)
				{
					amount++;
					continue;
				}
				// A limit of 0 means no cap; the check comes after the offset skip, so skipped
				// rows never count toward it.
				if (limit != 0 && taken >= limit)
				{
					break;
				}
				// A null name becomes empty, and the name is trimmed before both comparisons
				// below.
				elementName = item.CimInstanceProperties[dnatm.dgpwn(10015)].Value == null ? string.Empty : item.CimInstanceProperties[dnatm.dgpwn(10015)].Value.ToString().Trim();
				// Rows whose name equals their id property are left out. The id value is read
				// without a null check, so a null id throws NullReferenceException out of the
				// method; entries already added stay in the list.
				if (elementName == item.CimInstanceProperties[dnatm.dgpwn(10198)].Value.ToString())
				{
					continue;
				}
				if (!string.IsNullOrEmpty(name))
				{
					// Whole-name match that ignores case under the current culture; both sides are
					// trimmed.
					if (!string.Equals(name.Trim(), elementName, StringComparison.CurrentCultureIgnoreCase))
					{
						continue;
					}
				}
				string _id = item.CimInstanceProperties[dnatm.dgpwn(10198)].Value.ToString();
				// The state value is parsed twice, once for its text and once for the raw code. A
				// null or non-numeric value throws out of the loop.
				string _state = getEnabledStateText(ushort.Parse(item.CimInstanceProperties[dnatm.dgpwn(9846)].Value.ToString()));
				ushort _stateCode = ushort.Parse(item.CimInstanceProperties[dnatm.dgpwn(9846)].Value.ToString());
				string _health = getHealthStateText(ushort.Parse(item.CimInstanceProperties[dnatm.dgpwn(10122)].Value.ToString()));
				// The cast fails for a non-array value, and getOperationalStatusText throws on a
				// null array.
				string _status = getOperationalStatusText((ushort[])item.CimInstanceProperties[dnatm.dgpwn(9827)].Value);

				string _uptime = string.Empty;
				// A null or zero uptime leaves the text empty. Example: 90061000 ms becomes a
				// TimeSpan of 1 day, 1 hour, 1 minute and 1 second before formatting.
				if (item.CimInstanceProperties[dnatm.dgpwn(10131)].Value != null && ulong.Parse(item.CimInstanceProperties[dnatm.dgpwn(10131)].Value.ToString()) != 0)
				{
					TimeSpan uptime = TimeSpan.FromMilliseconds(ulong.Parse(item.CimInstanceProperties[dnatm.dgpwn(10131)].Value.ToString()));
					_uptime = uptime.ToString(dnatm.dgpwn(9809));
				}

				// Each date is null when its property is null. toDateTimeFromCim returns
				// DateTime.MinValue, not null, for values that are not DateTime.
				DateTime? _installDate = item.CimInstanceProperties[dnatm.dgpwn(9795)].Value != null ? toDateTimeFromCim(item.CimInstanceProperties[dnatm.dgpwn(9795)].Value) : (DateTime?)null;
				DateTime? _lastStateChange = item.CimInstanceProperties[dnatm.dgpwn(9781)].Value != null ? toDateTimeFromCim(item.CimInstanceProperties[dnatm.dgpwn(9781)].Value) : (DateTime?)null;
				DateTime? _lastConfigurationChange = item.CimInstanceProperties[dnatm.dgpwn(9751)].Value != null ? toDateTimeFromCim(item.CimInstanceProperties[dnatm.dgpwn(9751)].Value) : (DateTime?)null;

				int? _processId = null;
				// Zero is treated as no process. The value is checked as a ulong but stored
				// through int.Parse, which throws OverflowException above int.MaxValue.
				if (item.CimInstanceProperties[dnatm.dgpwn(9731)].Value != null && ulong.Parse(item.CimInstanceProperties[dnatm.dgpwn(9731)].Value.ToString()) != 0)
				{
					_processId = int.Parse(item.CimInstanceProperties[dnatm.dgpwn(9731)].Value.ToString());
				}

				hypervData.Instances.Add(new HyperVInstanceEntry
				{
					Id = _id,
					State = _state,
					StateCode = _stateCode,
					Health = _health,
					Status = _status,
					Uptime = _uptime,
					InstallDate = _installDate,
					LastStateChange = _lastStateChange,
					LastConfigurationChange = _lastConfigurationChange,
					ProcessId = _processId,
					Name = elementName
				});
				// Both counters move only for rows actually added.
				amount++;
				taken++;
			}
			return amount;
		}

		/// <summary>
		/// Same paging, filtering and mapping as enumerateInstances_mi, but reads ManagementObject
		/// properties and parses dates with toDateTimeFromDmtf, because these values arrive as
		/// strings. Throws PlatformNotSupportedException off Windows.
		/// </summary>
		public static int enumerateInstances_wmi(HyperVData hypervData, DraroTecRequest request, string name, int limit)
		{
			if (!OperatingSystem.IsWindows())
			{
				throw new PlatformNotSupportedException();
			}
			int taken = 0;
			int amount = 0;
			ManagementScope scope = request.getWMIScopeObject(hypervData.namespaceVersion == HyperVData.NamespaceVersions.V2 ? nameSpaceV2 : nameSpace);
			ObjectQuery sql = new ObjectQuery(instanceQuery);
			// The request builds the searcher for the chosen namespace and scope; searcher.Get
			// runs the query.
			using (ManagementObjectSearcher searcher = request.sendWMISearchRequest(hypervData.namespaceVersion == HyperVData.NamespaceVersions.V2 ? nameSpaceV2 : nameSpace, scope, sql))
			{
				using (ManagementObjectCollection res = searcher.Get())
				{
					string elementName = string.Empty;
					foreach (ManagementObject item in res)
					{
						if (request.Offset != 0 && amount < request.Offset)
						{
							amount++;
							continue;
						}
						if (limit != 0 && taken >= limit)
						{
							break;
						}
						// Same null-to-empty and trim handling as the MI variant.
						elementName = item[dnatm.dgpwn(8569)] == null ? string.Empty : item[dnatm.dgpwn(8569)].ToString().Trim();
						if (elementName == item[dnatm.dgpwn(8554)].ToString())
						{
							continue;
						}
						// Lowercases both sides with the current culture; the argument is trimmed
						// here, and the row name was trimmed above.
						if (!string.IsNullOrEmpty(name) && name.Trim().ToLower() != elementName.ToLower())
						{
							continue;
						}
						string _id = item[dnatm.dgpwn(8554)].ToString();
						string _state = getEnabledStateText(ushort.Parse(item[dnatm.dgpwn(12240)].ToString()));
						ushort _stateCode = ushort.Parse(item[dnatm.dgpwn(12240)].ToString());
						string _health = getHealthStateText(ushort.Parse(item[dnatm.dgpwn(8523)].ToString()));
						string _status = getOperationalStatusText((ushort[])item[dnatm.dgpwn(12184)]);

						string _uptime = string.Empty;
						if (item[dnatm.dgpwn(12280)] != null && ulong.Parse(item[dnatm.dgpwn(12280)].ToString()) != 0)
						{
							TimeSpan uptime = TimeSpan.FromMilliseconds(ulong.Parse(item[dnatm.dgpwn(12280)].ToString()));
							_uptime = uptime.ToString(dnatm.dgpwn(11845));
						}

						// A DMTF string of the wrong length gives DateTime.MinValue; non-numeric
						// fields make toDateTimeFromDmtf throw, and nothing here catches it.
						DateTime? _installDate = item[dnatm.dgpwn(11829)] != null ? toDateTimeFromDmtf(item[dnatm.dgpwn(11829)]) : (DateTime?)null;
						DateTime? _lastStateChange = item[dnatm.dgpwn(11990)] != null ? toDateTimeFromDmtf(item[dnatm.dgpwn(11990)]) : (DateTime?)null;
						DateTime? _lastConfigurationChange = item[dnatm.dgpwn(11939)] != null ? toDateTimeFromDmtf(item[dnatm.dgpwn(11939)]) : (DateTime?)null;

						int? _processId = null;
						if (item[dnatm.dgpwn(11321)] != null && ulong.Parse(item[dnatm.dgpwn(11321)].ToString()) != 0)
						{
							_processId = int.Parse(item[dnatm.dgpwn(11321)].ToString());
						}

						hypervData.Instances.Add(new HyperVInstanceEntry
						{
							Id = _id,
							State = _state,
							StateCode = _stateCode,
							Health = _health,
							Status = _status,
							Uptime = _uptime,
							InstallDate = _installDate,
							LastStateChange = _lastStateChange,
							LastConfigurationChange = _lastConfigurationChange,
							ProcessId = _processId,
							Name = elementName
						});
						amount++;
						taken++;
					}
					// Disposes the collection inside its using block and swallows any exception;
					// the using statement disposes it again on exit.
					try
					{
						res.Dispose();
					}
					catch
					{
					}
				}
				// Same explicit, exception-swallowing disposal for the searcher before its using
				// block ends.
				try
				{
					searcher.Dispose();
				}
				catch
				{
				}
			}
			return amount;
		}

		/// <summary>
		/// Same dispatch rule as enumerateInstances: Windows always takes the WMI path.
		/// </summary>
		public static List<VM_SummaryInformation> enumerateSummaries(string mode, HyperVData hypervData, DraroTecRequest request, string name, out string errorOutput)
		{
			if (mode == dnatm.dgpwn(10482) || OperatingSystem.IsWindows())
			{
				return enumerateSummaries_wmi(hypervData, request, name, out errorOutput);
			}
			else
			{
				return enumerateSummaries_mi(hypervData, request, name, out errorOutput);
			}
		}

		/// <summary>
		/// Builds one VM_SummaryInformation per returned row. Each field is read in its own try
		/// block, so a missing or malformed property leaves that field at its default instead of
		/// dropping the row. Failures outside those blocks, such as the query itself, are caught
		/// and reported through errorOutput, and rows gathered so far are still returned.
		/// </summary>
		public static List<VM_SummaryInformation> enumerateSummaries_mi(HyperVData hypervData, DraroTecRequest request, string name, out string errorOutput)
		{
			CimSession cimSession;
			IEnumerable<CimInstance> instances;
			errorOutput = "";
			string sql = summaryQuery;
			List<VM_SummaryInformation> result = new List<VM_SummaryInformation>();
			try
			{
				if (!string.IsNullOrEmpty(name))
				{
					// The name passes through escapeWqlValue before it is joined into the query
					// text, so quotes and backslashes in it are escaped.
					sql = string.Concat(sql, dnatm.dgpwn(10433), escapeWqlValue(name), dnatm.dgpwn(10388));
				}
				string cimNamespace = CimManager.getNamespacePath(hypervData.namespaceVersion == HyperVData.NamespaceVersions.V2 ? nameSpaceV2 : nameSpace, request.ComputerName);
				cimSession = request.rR_GetCimSession();
				instances = CimManager.queryInstances(cimSession, cimNamespace, sql);
				foreach (CimInstance item in instances)
				{
					string _name = "";
					try
					{
						// The VM name comes from the path property: a fixed substring is removed,
						// and the text before the first backslash is kept. A path with no
						// backslash is kept whole.
						string path = item.CimInstanceProperties[dnatm.dgpwn(10394)].Value == null ? string.Empty : item.CimInstanceProperties[dnatm.dgpwn(10394)].Value.ToString().Trim();
						path = path.Replace(dnatm.dgpwn(10369), "");
						_name = path.Split('\\', StringSplitOptions.None)[0];
					}
					catch
					{
					}
					DateTime? _creationTime = null;
					try
					{
						_creationTime = item.CimInstanceProperties[dnatm.dgpwn(10380)].Value != null ? toDateTimeFromCim(item.CimInstanceProperties[dnatm.dgpwn(10380)].Value) : (DateTime?)null;
					}
					catch
					{
					}
					string _elementName = "";
					try
					{
						_elementName = item.CimInstanceProperties[dnatm.dgpwn(14201)].Value == null ? string.Empty : item.CimInstanceProperties[dnatm.dgpwn(14201)].Value.ToString().Trim();
					}
					catch
					{
					}
					string _notes = "";
					try
					{
						_notes = item.CimInstanceProperties[dnatm.dgpwn(14177)].Value == null ? string.Empty : item.CimInstanceProperties[dnatm.dgpwn(14177)].Value.ToString().Trim();
					}
					catch
					{
					}
					string _identifier = "";
					try
					{
						// The identifier is the fourth colon-separated field. With fewer than four
						// fields the index throws and the identifier stays empty. Example: a:b:c:d
						// gives d.
						_identifier = item.CimInstanceProperties[dnatm.dgpwn(14170)].Value == null ? string.Empty : item.CimInstanceProperties[dnatm.dgpwn(14170)].Value.ToString().Split(':', StringSplitOptions.None)[3];
					}
					catch
					{
					}
					string _version = "";
					try
					{
						// A null version becomes empty before the replacement.
						_version = (item.CimInstanceProperties[dnatm.dgpwn(14159)].Value?.ToString() ?? "").Replace(dnatm.dgpwn(14129), dnatm.dgpwn(14132));
					}
					catch
					{
					}
					ushort _enabledState = 0;
					try
					{
						// A null or out-of-range state throws and leaves 0.
						_enabledState = ushort.Parse(item.CimInstanceProperties[dnatm.dgpwn(14139)].Value.ToString());
					}
					catch
					{
					}
					ushort[] _operationalStatus = null;
					try
					{
						_operationalStatus = (ushort[])item.CimInstanceProperties[dnatm.dgpwn(14117)].Value;
					}
					catch
					{
					}
					string _heartbeat = "";
					try
					{
						// A numeric heartbeat is turned into text. A null or non-numeric one lands
						// in the catch and is stored as raw text, or as empty when null.
						_heartbeat = getHeartbeatText(int.Parse(item.CimInstanceProperties[dnatm.dgpwn(14110)].Value?.ToString() ?? ""));
					}
					catch
					{
						_heartbeat = item.CimInstanceProperties[dnatm.dgpwn(14110)].Value?.ToString() ?? "";
					}
					int _processorLoad = 0;
					try
					{
						_processorLoad = int.Parse(item.CimInstanceProperties[dnatm.dgpwn(14084)].Value?.ToString() ?? "");
					}
					catch
					{
					}
					bool _isShielded = false;
					try
					{
						_isShielded = bool.Parse(item.CimInstanceProperties[dnatm.dgpwn(14334)].Value?.ToString() ?? "");
					}
					catch
					{
					}
					long _memoryUsage = 0;
					try
					{
						_memoryUsage = long.Parse(item.CimInstanceProperties[dnatm.dgpwn(14299)].Value?.ToString() ?? "");
					}
					catch
					{
					}
					long _memoryAvailable = 0;
					try
					{
						// The buffer is parsed with int.Parse, so a value outside int range leaves
						// available memory at 0. int.MaxValue also leaves 0. Otherwise available
						// memory is the share of usage left after the buffer percentage: usage
						// 4096 with buffer 25 gives 4096*75/100 = 3072. This relies on
						// _memoryUsage being read first.
						long buffer = int.Parse(item.CimInstanceProperties[dnatm.dgpwn(14279)].Value?.ToString() ?? "");
						if (buffer != int.MaxValue)
						{
							_memoryAvailable = _memoryUsage * (100 - buffer) / 100;
						}
					}
					catch
					{
					}
					result.Add(new VM_SummaryInformation
					{
						Name = _name,
						CreationTime = _creationTime,
						ElementName = _elementName,
						Notes = _notes,
						Identifier = _identifier,
						Version = _version,
						EnabledState = _enabledState,
						OperationalStatus = _operationalStatus,
						Heartbeat = _heartbeat,
						MemoryAvailable = _memoryAvailable,
						ProcessorLoad = _processorLoad,
						MemoryUsage = _memoryUsage,
						IsShielded = _isShielded
					});
				}
			}
			catch (Exception ex)
			{
				// The exception text is appended to a fixed prefix; result keeps every row added
				// before the failure.
				errorOutput = dnatm.dgpwn(14263) + ex;
			}
			return result;
		}

		/// <summary>
		/// Calls a method on the service object for one VM's settings and fills a single
		/// VM_SummaryInformation from the returned summaries. The entry always carries vmName, and
		/// other fields are set only for properties whose names match the keys below. Any
		/// exception, including the one caused by a null settings object from getVirSysMs, ends in
		/// errorOutput and an empty list. Throws PlatformNotSupportedException off Windows.
		/// </summary>
		public static List<VM_SummaryInformation> getSummaryInformation_wmi(HyperVData hypervData, DraroTecRequest request, string vmName, out string errorOutput)
		{
			ManagementObject managementService;
			ManagementObject settingData;
			ManagementObject[] settingDatas;
			ManagementBaseObject inParams;
			string[] settingPaths;
			ManagementBaseObject outParams;
			VM_SummaryInformation summaryInformation;

			if (!OperatingSystem.IsWindows())
			{
				throw new PlatformNotSupportedException();
			}
			errorOutput = "";
			List<VM_SummaryInformation> result = new List<VM_SummaryInformation>();
			try
			{
				ManagementScope scope = request.getWMIScopeObject(hypervData.namespaceVersion == HyperVData.NamespaceVersions.V2 ? nameSpaceV2 : nameSpace);
				managementService = HyperVUtility.getServiceObject(scope, dnatm.dgpwn(12341));
				settingData = getVirSysMs(vmName, scope);
				// The method takes an array of settings paths; here it holds exactly one.
				settingDatas = new ManagementObject[1];
				settingDatas[0] = settingData;
				inParams = managementService.GetMethodParameters(dnatm.dgpwn(12496));
				settingPaths = new string[settingDatas.Length];
				for (int i = 0; i < settingPaths.Length; i++)
				{
					settingPaths[i] = settingDatas[i].Path.Path;
				}
				// Requests codes 0 to 199. Slots 5, 6 and 7 stay at 0, so code 0 appears four
				// times and codes 5 to 7 are not requested.
				uint[] requestedInformation = new uint[200];
				for (int i = 0; i < 200; i++)
				{
					if (i != 5 && i != 6 && i != 7)
					{
						requestedInformation[i] = (ushort)i;
					}
				}
				inParams[dnatm.dgpwn(12469)] = settingPaths;
				inParams[dnatm.dgpwn(16240)] = requestedInformation;
				outParams = managementService.InvokeMethod(dnatm.dgpwn(12496), inParams, null);
				summaryInformation = new VM_SummaryInformation();
				summaryInformation.Name = vmName;
				// A return value of 0 means the summaries are read. Any other value only writes a
				// console line, and the entry is still added with just its name.
				if ((uint)outParams[dnatm.dgpwn(16199)] == 0)
				{
					ManagementBaseObject[] summaries = (ManagementBaseObject[])outParams[dnatm.dgpwn(16179)];
					// Properties are matched by name on each summary, so when there are several
					// summaries, later ones overwrite earlier fields.
					foreach (ManagementBaseObject summary in summaries)
					{
						foreach (PropertyData property in summary.Properties)
						{
							string propertyName = property.Name;
							if (propertyName == dnatm.dgpwn(16301))
							{
								// A null value gives 0. A non-numeric value throws to the outer
								// catch, which leaves the result list empty.
								summaryInformation.ProcessorLoad = summary[dnatm.dgpwn(16301)] == null ? 0L : long.Parse(summary[dnatm.dgpwn(16301)]?.ToString() ?? "");
							}
							else if (propertyName == dnatm.dgpwn(15983))
							{
								summaryInformation.CreationTime = toDateTimeFromDmtf(summary[dnatm.dgpwn(15983)]);
							}
							else if (propertyName == dnatm.dgpwn(15213))
							{
								summaryInformation.Notes = summary[dnatm.dgpwn(15213)]?.ToString() ?? "";
							}
							else if (propertyName == dnatm.dgpwn(15113))
							{
								summaryInformation.Heartbeat = summary[dnatm.dgpwn(15113)] == null ? "" : getHeartbeatText(int.Parse(summary[dnatm.dgpwn(15113)]?.ToString() ?? ""));
							}
							else if (propertyName == dnatm.dgpwn(14886))
							{
								// Available memory needs both the usage and the buffer property of
								// the same summary, and any parse failure leaves 0. Same formula
								// as the MI variant: usage 2000 with buffer 10 gives 1800.
								long _memoryAvailable = 0;
								try
								{
									long usage = long.Parse(summary[dnatm.dgpwn(14722)]?.ToString() ?? "");
									long buffer = long.Parse(summary[dnatm.dgpwn(14886)]?.ToString() ?? "");
									if (buffer != int.MaxValue)
									{
										_memoryAvailable = usage * (100 - buffer) / 100;
									}
								}
								catch
								{
								}
								summaryInformation.MemoryAvailable = _memoryAvailable;
							}
							else if (propertyName == dnatm.dgpwn(14657))
							{
								// bool.Parse throws on an empty string, so a null value sends
								// control to the outer catch.
								summaryInformation.IsShielded = bool.Parse(summary[dnatm.dgpwn(14657)]?.ToString() ?? "");
							}
							else if (propertyName == dnatm.dgpwn(14722))
							{
								summaryInformation.MemoryUsage = summary[dnatm.dgpwn(14722)] == null ? 0L : long.Parse(summary[dnatm.dgpwn(14722)]?.ToString() ?? "");
							}
							else if (propertyName == dnatm.dgpwn(14451))
							{
								string _version = summary[dnatm.dgpwn(14451)]?.ToString() ?? "";
								_version = _version.Replace(dnatm.dgpwn(1275), dnatm.dgpwn(1278));
								summaryInformation.Version = _version;
							}
							else if (propertyName == dnatm.dgpwn(14412))
							{
								summaryInformation.EnabledState = ushort.Parse(summary[dnatm.dgpwn(14412)]?.ToString() ?? "");
							}
							else if (propertyName == dnatm.dgpwn(14383))
							{
								summaryInformation.OperationalStatus = (ushort[])summary[dnatm.dgpwn(14383)];
							}
							else if (propertyName == dnatm.dgpwn(1104))
							{
								summaryInformation.ElementName = summary[dnatm.dgpwn(1104)]?.ToString() ?? "";
							}
						}
					}
				}
				else
				{
					Console.WriteLine(dnatm.dgpwn(1277));
				}
				inParams.Dispose();
				outParams.Dispose();
				result.Add(summaryInformation);
			}
			catch (Exception ex)
			{
				errorOutput = dnatm.dgpwn(1207) + ex;
			}
			return result;
		}

		/// <summary>
		/// WMI form of enumerateSummaries_mi, with the same per-field fallbacks and memory formula.
		/// Dates go through toDateTimeFromDmtf, and the version text is stored without the
		/// replacement the MI variant applies. Throws PlatformNotSupportedException off Windows;
		/// later failures are reported through errorOutput.
		/// </summary>
		public static List<VM_SummaryInformation> enumerateSummaries_wmi(HyperVData hypervData, DraroTecRequest request, string name, out string errorOutput)
		{
			if (!OperatingSystem.IsWindows())
			{
				throw new PlatformNotSupportedException();
			}
			errorOutput = "";
			string query = summaryQuery;
			List<VM_SummaryInformation> result = new List<VM_SummaryInformation>();
			try
			{
				if (!string.IsNullOrEmpty(name))
				{
					query = string.Concat(query, dnatm.dgpwn(1157), escapeWqlValue(name), dnatm.dgpwn(871));
				}
				ManagementScope scope = request.getWMIScopeObject(hypervData.namespaceVersion == HyperVData.NamespaceVersions.V2 ? nameSpaceV2 : nameSpace);
				ObjectQuery sql = new ObjectQuery(query);
				using (ManagementObjectSearcher searcher = request.sendWMISearchRequest(hypervData.namespaceVersion == HyperVData.NamespaceVersions.V2 ? nameSpaceV2 : nameSpace, scope, sql))
				{
					using (ManagementObjectCollection res = searcher.Get())
					{
						foreach (ManagementObject item in res)
						{
							string _name = "";
							try
							{
								string path = item[dnatm.dgpwn(869)] == null ? string.Empty : item[dnatm.dgpwn(869)].ToString().Trim();
								path = path.Replace(dnatm.dgpwn(848), "");
								_name = path.Split('\\', StringSplitOptions.None)[0];
							}
							catch
							{
							}
							DateTime? _creationTime = null;
							try
							{
								_creationTime = item[dnatm.dgpwn(863)] != null ? toDateTimeFromDmtf(item[dnatm.dgpwn(863)]) : (DateTime?)null;
							}
							catch
							{
							}
							string _elementName = "";
							try
							{
								_elementName = item[dnatm.dgpwn(840)] == null ? string.Empty : item[dnatm.dgpwn(840)].ToString().Trim();
							}
							catch
							{
							}
							string _notes = "";
							try
							{
								_notes = item[dnatm.dgpwn(816)] == null ? string.Empty : item[dnatm.dgpwn(816)].ToString().Trim();
							}
							catch
							{
							}
							string _identifier = "";
							try
							{
								_identifier = item[dnatm.dgpwn(805)] == null ? string.Empty : item[dnatm.dgpwn(805)].ToString().Split(':', StringSplitOptions.None)[3];
							}
							catch
							{
							}
							string _version = "";
							try
							{
								_version = item[dnatm.dgpwn(798)]?.ToString() ?? "";
							}
							catch
							{
							}
							ushort _enabledState = 0;
							try
							{
								_enabledState = ushort.Parse(item[dnatm.dgpwn(768)].ToString());
							}
							catch
							{
							}
							ushort[] _operationalStatus = null;
							try
							{
								_operationalStatus = (ushort[])item[dnatm.dgpwn(1010)];
							}
							catch
							{
							}
							string _heartbeat = "";
							try
							{
								_heartbeat = getHeartbeatText(int.Parse(item[dnatm.dgpwn(999)]?.ToString() ?? ""));
							}
							catch
							{
								_heartbeat = item[dnatm.dgpwn(999)]?.ToString() ?? "";
							}
							int _processorLoad = 0;
							try
							{
								_processorLoad = int.Parse(item[dnatm.dgpwn(1005)]?.ToString() ?? "");
							}
							catch
							{
							}
							bool _isShielded = false;
							try
							{
								_isShielded = bool.Parse(item[dnatm.dgpwn(967)]?.ToString() ?? "");
							}
							catch
							{
							}
							long _memoryUsage = 0;
							try
							{
								_memoryUsage = long.Parse(item[dnatm.dgpwn(928)]?.ToString() ?? "");
							}
							catch
							{
							}
							long _memoryAvailable = 0;
							try
							{
								// Same buffer rule as the MI variant: int.MaxValue or a value
								// int.Parse rejects leaves available memory at 0.
								long buffer = int.Parse(item[dnatm.dgpwn(940)]?.ToString() ?? "");
								if (buffer != int.MaxValue)
								{
									_memoryAvailable = _memoryUsage * (100 - buffer) / 100;
								}
							}
							catch
							{
							}
							result.Add(new VM_SummaryInformation
							{
								Name = _name,
								CreationTime = _creationTime,
								ElementName = _elementName,
								Notes = _notes,
								Identifier = _identifier,
								Version = _version,
								EnabledState = _enabledState,
								OperationalStatus = _operationalStatus,
								Heartbeat = _heartbeat,
								MemoryAvailable = _memoryAvailable,
								ProcessorLoad = _processorLoad,
								MemoryUsage = _memoryUsage,
								IsShielded = _isShielded
							});
						}
						try
						{
							res.Dispose();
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
				errorOutput = dnatm.dgpwn(924) + ex;
			}
			return result;
		}

		/// <summary>
		/// Maps heartbeat codes 2, 6, 12 and 13 to texts. Every other code gets the same default
		/// text, so unknown codes are not shown as numbers.
		/// </summary>
		private static string getHeartbeatText(int heartbeat)
		{
			switch (heartbeat)
			{
				case 2:
					return dnatm.dgpwn(616);
				case 6:
					return dnatm.dgpwn(595);
				case 12:
					return dnatm.dgpwn(601);
				case 13:
					return dnatm.dgpwn(585);
				default:
					return dnatm.dgpwn(545);
			}
		}

		/// <summary>
		/// Same dispatch rule as the other entry points.
		/// </summary>
		public static List<VM_NetworkInformation> enumerateNetworkAdapters(HyperVData hypervData, DraroTecRequest request, string name, string mode)
		{
			if (mode == dnatm.dgpwn(553) || OperatingSystem.IsWindows())
			{
				return enumerateNetworkAdapters_wmi(hypervData, request, name);
			}
			else
			{
				return enumerateNetworkAdapters_mi(hypervData, request, name);
			}
		}

		/// <summary>
		/// Returns one VM_NetworkInformation per adapter row whose VM name, cut from the path
		/// property, equals name exactly and case-sensitively; an empty name keeps every row. A row
		/// whose path can't be read is skipped. Array properties are joined into single strings,
		/// and a null or non-string-array value leaves that field empty. Throws
		/// PlatformNotSupportedException off Windows.
		/// </summary>
		public static List<VM_NetworkInformation> enumerateNetworkAdapters_wmi(HyperVData hypervData, DraroTecRequest request, string name)
		{
			if (!OperatingSystem.IsWindows())
			{
				throw new PlatformNotSupportedException();
			}
			List<VM_NetworkInformation> result = new List<VM_NetworkInformation>();
			string _name = "";
			ManagementScope scope = request.getWMIScopeObject(hypervData.namespaceVersion == HyperVData.NamespaceVersions.V2 ? nameSpaceV2 : nameSpace);
			ObjectQuery sql = new ObjectQuery(networkQuery);
			using (ManagementObjectSearcher searcher = request.sendWMISearchRequest(hypervData.namespaceVersion == HyperVData.NamespaceVersions.V2 ? nameSpaceV2 : nameSpace, scope, sql))
			{
				using (ManagementObjectCollection res = searcher.Get())
				{
					foreach (ManagementObject item in res)
					{
						try
						{
							// A null path becomes empty, which yields an empty VM name rather than
							// an exception.
							string path = (item[dnatm.dgpwn(557)]?.ToString() ?? "").Replace(dnatm.dgpwn(536), "");
							_name = path.Split('\\', StringSplitOptions.None)[0];
							if (!string.IsNullOrEmpty(name) && _name != name)
							{
								continue;
							}
						}
						catch
						{
							continue;
						}
						// One separator joins all four array properties below.
						string separator = dnatm.dgpwn(752);
						string _ipAddresses = "";
						try
						{
							string[] values = (string[])item[dnatm.dgpwn(758)];
							if (values != null)
							{
								_ipAddresses = string.Join(separator, values);
							}
						}
						catch
						{
						}
						string _subnets = "";
						try
						{
							string[] values = (string[])item[dnatm.dgpwn(742)];
							if (values != null)
							{
								_subnets = string.Join(separator, values);
							}
						}
						catch
						{
						}
						string _gateways = "";
						try
						{
							string[] values = (string[])item[dnatm.dgpwn(749)];
							if (values != null)
							{
								_gateways = string.Join(separator, values);
							}
						}
						catch
						{
						}
						string _dnsServers = "";
						try
						{
							string[] values = (string[])item[dnatm.dgpwn(729)];
							if (values != null)
							{
								_dnsServers = string.Join(separator, values);
							}
						}
						catch
						{
						}
						bool _dhcpEnabled = false;
						try
						{
							_dhcpEnabled = bool.Parse(item[dnatm.dgpwn(705)]?.ToString() ?? "");
						}
						catch
						{
						}
						result.Add(new VM_NetworkInformation
						{
							IPAddresses = _ipAddresses,
							DHCPEnabled = _dhcpEnabled,
							Subnets = _subnets,
							VMName = _name,
							DefaultGateways = _gateways,
							DNSServers = _dnsServers
						});
					}
					try
					{
						res.Dispose();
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
				// The result is returned from inside the using block, after both explicit
				// disposals.
				return result;
			}
		}

		/// <summary>
		/// CIM form of enumerateNetworkAdapters_wmi with the same name filtering and joining. Query
		/// failures are not caught here and reach the caller.
		/// </summary>
		public static List<VM_NetworkInformation> enumerateNetworkAdapters_mi(HyperVData hypervData, DraroTecRequest request, string name)
		{
			CimSession cimSession;
			IEnumerable<CimInstance> instances;
			List<VM_NetworkInformation> result = new List<VM_NetworkInformation>();
			string _name = "";
			string cimNamespace = CimManager.getNamespacePath(hypervData.namespaceVersion == HyperVData.NamespaceVersions.V2 ? nameSpaceV2 : nameSpace, request.ComputerName);
			cimSession = request.rR_GetCimSession();
			instances = CimManager.queryInstances(cimSession, cimNamespace, networkQuery);
			foreach (CimInstance item in instances)
			{
				try
				{
					string path = (item.CimInstanceProperties[dnatm.dgpwn(717)].Value?.ToString() ?? "").Replace(dnatm.dgpwn(696), "");
					_name = path.Split('\\', StringSplitOptions.None)[0];
					if (!string.IsNullOrEmpty(name) && _name != name)
					{
						continue;
					}
				}
				catch
				{
					continue;
				}
				string separator = dnatm.dgpwn(656);
				string _ipAddresses = "";
				try
				{
					string[] values = (string[])item.CimInstanceProperties[dnatm.dgpwn(662)].Value;
					if (values != null)
					{
						_ipAddresses = string.Join(separator, values);
					}
				}
				catch
				{
				}
				string _subnets = "";
				try
				{
					string[] values = (string[])item.CimInstanceProperties[dnatm.dgpwn(646)].Value;
					if (values != null)
					{
						_subnets = string.Join(separator, values);
					}
				}
				catch
				{
				}
				string _gateways = "";
				try
				{
					string[] values = (string[])item.CimInstanceProperties[dnatm.dgpwn(653)].Value;
					if (values != null)
					{
						_gateways = string.Join(separator, values);
					}
				}
				catch
				{
				}
				string _dnsServers = "";
				try
				{
					string[] values = (string[])item.CimInstanceProperties[dnatm.dgpwn(377)].Value;
					if (values != null)
					{
						_dnsServers = string.Join(separator, values);
					}
				}
				catch
				{
				}
				bool _dhcpEnabled = false;
				try
				{
					_dhcpEnabled = bool.Parse(item.CimInstanceProperties[dnatm.dgpwn(353)].Value?.ToString() ?? "");
				}
				catch
				{
				}
				result.Add(new VM_NetworkInformation
				{
					IPAddresses = _ipAddresses,
					DHCPEnabled = _dhcpEnabled,
					Subnets = _subnets,
					VMName = _name,
					DefaultGateways = _gateways,
					DNSServers = _dnsServers
				});
			}
			return result;
		}

		/// <summary>
		/// Linear search by exact, case-sensitive Name. With duplicate names the first entry wins,
		/// and null means no match.
		/// </summary>
		private static VM_SummaryInformation getSummaryByName(List<VM_SummaryInformation> enumInputData, string key)
		{
			foreach (VM_SummaryInformation enumInputInstance in enumInputData)
			{
				if (enumInputInstance.Name == key)
				{
					return enumInputInstance;
				}
			}
			return null;
		}

		/// <summary>
		/// Same dispatch rule as the other entry points. Nothing is returned; results are written
		/// into the entries of inputs, so that list should come from a summary enumeration.
		/// </summary>
		public static void enumerateMemorySettings(string mode, HyperVData hypervData, DraroTecRequest request, List<VM_SummaryInformation> inputs)
		{
			if (mode == dnatm.dgpwn(365) || OperatingSystem.IsWindows())
			{
				enumerateMemorySettings_wmi(hypervData, request, inputs);
			}
			else
			{
				enumerateMemorySettings_mi(hypervData, request, inputs);
			}
		}

		/// <summary>
		/// For each memory-settings row, finds the summary with the same VM name and sets its
		/// startup, minimum and maximum memory, its dynamic flag and its status text. Rows with one
		/// particular name, or with no matching summary, are skipped. Each field is parsed in its
		/// own try block, so one bad value leaves only that field unset. Throws
		/// PlatformNotSupportedException off Windows.
		/// </summary>
		public static void enumerateMemorySettings_wmi(HyperVData hypervData, DraroTecRequest request, List<VM_SummaryInformation> inputs)
		{
			if (!OperatingSystem.IsWindows())
			{
				throw new PlatformNotSupportedException();
			}
			VM_SummaryInformation collectSummaryInformation = null;
			ManagementScope scope = request.getWMIScopeObject(hypervData.namespaceVersion == HyperVData.NamespaceVersions.V2 ? nameSpaceV2 : nameSpace);
			ObjectQuery sql = new ObjectQuery(dnatm.dgpwn(337));
			using (ManagementObjectSearcher searcher = request.sendWMISearchRequest(hypervData.namespaceVersion == HyperVData.NamespaceVersions.V2 ? nameSpaceV2 : nameSpace, scope, sql))
			{
				using (ManagementObjectCollection res = searcher.Get())
				{
					foreach (ManagementObject item in res)
					{
						string _name = "";
						try
						{
							string instanceId = item[dnatm.dgpwn(485)]?.ToString() ?? "";
							// The VM name is the text before the first backslash of the instance
							// id, with a fixed substring removed.
							_name = instanceId.Split('\\', StringSplitOptions.None)[0].Replace(dnatm.dgpwn(464), "");
							if (_name == dnatm.dgpwn(479))
							{
								continue;
							}
							collectSummaryInformation = getSummaryByName(inputs, _name);
							if (collectSummaryInformation == null)
							{
								continue;
							}
						}
						catch
						{
							continue;
						}
						long _startupMemory = 0;
						try
						{
							_startupMemory = long.Parse(item[dnatm.dgpwn(458)] == null ? string.Empty : item[dnatm.dgpwn(458)].ToString().Trim());
							collectSummaryInformation.StartupMemory = _startupMemory;
						}
						catch
						{
						}
						bool _dynamicMemory = false;
						try
						{
							// A null value throws here, which leaves _dynamicMemory false, so the
							// status below takes the non-dynamic branch.
							_dynamicMemory = bool.Parse(item[dnatm.dgpwn(442)].ToString());
							collectSummaryInformation.DynamicMemoryEnabled = _dynamicMemory;
						}
						catch
						{
						}
						long _minimumMemory = 0;
						try
						{
							_minimumMemory = long.Parse(item[dnatm.dgpwn(431)] == null ? string.Empty : item[dnatm.dgpwn(431)].ToString().Trim());
							collectSummaryInformation.MinimumMemory = _minimumMemory;
						}
						catch
						{
						}
						long _maximumMemory = 0;
						try
						{
							_maximumMemory = long.Parse(item[dnatm.dgpwn(411)] == null ? string.Empty : item[dnatm.dgpwn(411)].ToString().Trim());
							collectSummaryInformation.MaximumMemory = _maximumMemory;
						}
						catch
						{
						}
						try
						{
							string _memoryStatus = "";
							// With dynamic memory, pressure gives one text. Otherwise the
							// summary's MemoryBuffer decides: int.MaxValue gives no status, a
							// negative value gives one text, above 80 another and 0 to 80 a third.
							// Example: buffer 85 picks the above-80 text, while 80 picks the
							// other. Without dynamic memory, only HasMemoryPressure sets a text. A
							// failed pressure parse leaves MemoryStatus unchanged.
							if (_dynamicMemory)
							{
								bool _pressure = bool.Parse(item[dnatm.dgpwn(413)]?.ToString() ?? "");
								if (_pressure)
								{
									_memoryStatus = dnatm.dgpwn(396);
								}
								else if (collectSummaryInformation != null)
								{
									long _buffer = collectSummaryInformation.MemoryBuffer;
									if (_buffer != int.MaxValue)
									{
										if (_buffer < 0)
										{
											_memoryStatus = dnatm.dgpwn(119);
										}
										else
										{
											_memoryStatus = _buffer > 80 ? dnatm.dgpwn(99) : dnatm.dgpwn(127);
										}
									}
								}
							}
							else if (collectSummaryInformation != null && collectSummaryInformation.HasMemoryPressure)
							{
								_memoryStatus = dnatm.dgpwn(102);
							}
							// An empty status is still written, which replaces any earlier value.
							collectSummaryInformation.MemoryStatus = _memoryStatus;
						}
						catch (Exception)
						{
						}
					}
					try
					{
						res.Dispose();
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
		/// CIM form of enumerateMemorySettings_wmi with the same matching and status rules. Values
		/// are trimmed before parsing, and query failures reach the caller.
		/// </summary>
		public static void enumerateMemorySettings_mi(HyperVData hypervData, DraroTecRequest request, List<VM_SummaryInformation> inputs)
		{
			CimSession cimSession;
			IEnumerable<CimInstance> instances;
			VM_SummaryInformation collectSummaryInformation = null;
			string cimNamespace = CimManager.getNamespacePath(hypervData.namespaceVersion == HyperVData.NamespaceVersions.V2 ? nameSpaceV2 : nameSpace, request.ComputerName);
			cimSession = request.rR_GetCimSession();
			instances = CimManager.queryInstances(cimSession, cimNamespace, dnatm.dgpwn(111));
			foreach (CimInstance item in instances)
			{
				string _name = "";
				try
				{
					string instanceId = item.CimInstanceProperties[dnatm.dgpwn(227)].Value == null ? string.Empty : item.CimInstanceProperties[dnatm.dgpwn(227)].Value.ToString().Trim();
					_name = instanceId.Split('\\', StringSplitOptions.None)[0].Replace(dnatm.dgpwn(238), "");
					if (_name == dnatm.dgpwn(213))
					{
						continue;
					}
					collectSummaryInformation = getSummaryByName(inputs, _name);
					if (collectSummaryInformation == null)
					{
						continue;
					}
				}
				catch
				{
					continue;
				}
				long _startupMemory = 0;
				try
				{
					_startupMemory = long.Parse(item.CimInstanceProperties[dnatm.dgpwn(192)].Value == null ? string.Empty : item.CimInstanceProperties[dnatm.dgpwn(192)].Value.ToString().Trim());
					collectSummaryInformation.StartupMemory = _startupMemory;
				}
				catch
				{
				}
				bool _dynamicMemory = false;
				try
				{
					_dynamicMemory = bool.Parse(item.CimInstanceProperties[dnatm.dgpwn(176)].Value == null ? string.Empty : item.CimInstanceProperties[dnatm.dgpwn(176)].Value.ToString().Trim());
					collectSummaryInformation.DynamicMemoryEnabled = _dynamicMemory;
				}
				catch
				{
				}
				long _minimumMemory = 0;
				try
				{
					_minimumMemory = long.Parse(item.CimInstanceProperties[dnatm.dgpwn(165)].Value == null ? string.Empty : item.CimInstanceProperties[dnatm.dgpwn(165)].Value.ToString().Trim());
					collectSummaryInformation.MinimumMemory = _minimumMemory;
				}
				catch
				{
				}
				long _maximumMemory = 0;
				try
				{
					_maximumMemory = long.Parse(item.CimInstanceProperties[dnatm.dgpwn(145)].Value == null ? string.Empty : item.CimInstanceProperties[dnatm.dgpwn(145)].Value.ToString().Trim());
					collectSummaryInformation.MaximumMemory = _maximumMemory;
				}
				catch
				{
				}
				try
				{
					string _memoryStatus = "";
					if (_dynamicMemory)
					{
						bool _pressure = bool.Parse(item.CimInstanceProperties[dnatm.dgpwn(155)].Value == null ? string.Empty : item.CimInstanceProperties[dnatm.dgpwn(155)].Value.ToString().Trim());
						if (_pressure)
						{
							_memoryStatus = dnatm.dgpwn(138);
						}
						else if (collectSummaryInformation != null)
						{
							long _buffer = collectSummaryInformation.MemoryBuffer;
							if (_buffer != int.MaxValue)
							{
								if (_buffer < 0)
								{
									_memoryStatus = dnatm.dgpwn(141);
								}
								else
								{
									_memoryStatus = _buffer > 80 ? dnatm.dgpwn(3961) : dnatm.dgpwn(3957);
								}
							}
						}
					}
					else if (collectSummaryInformation != null && collectSummaryInformation.HasMemoryPressure)
					{
						_memoryStatus = dnatm.dgpwn(3964);
					}
					collectSummaryInformation.MemoryStatus = _memoryStatus;
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Turns an enabled-state code into text. Codes 0 to 10 and eight codes from 32768 up have
		/// texts; 9 and 32768 share one text, as do 10 and 32770. Codes with no case, such as 32772
		/// or 32775, come back as their number, so 32772 gives "32772".
		/// </summary>
		private static string getEnabledStateText(ushort state)
		{
			string output = string.Empty;
			switch (state)
			{
				case 0:
					output = dnatm.dgpwn(3879);
					break;
				case 1:
					output = dnatm.dgpwn(3887);
					break;
				case 2:
					output = dnatm.dgpwn(3857);
					break;
				case 3:
					output = dnatm.dgpwn(3865);
					break;
				case 4:
					output = dnatm.dgpwn(3869);
					break;
				case 5:
					output = dnatm.dgpwn(3855);
					break;
				case 6:
					output = dnatm.dgpwn(4094);
					break;
				case 7:
					output = dnatm.dgpwn(4064);
					break;
				case 8:
					output = dnatm.dgpwn(4072);
					break;
				case 9:
					output = dnatm.dgpwn(4049);
					break;
				case 10:
					output = dnatm.dgpwn(4056);
					break;
				case 32768:
					output = dnatm.dgpwn(4049);
					break;
				case 32769:
					output = dnatm.dgpwn(4033);
					break;
				case 32770:
					output = dnatm.dgpwn(4056);
					break;
				case 32771:
					output = dnatm.dgpwn(4047);
					break;
				case 32773:
					output = dnatm.dgpwn(4024);
					break;
				case 32774:
					output = dnatm.dgpwn(4003);
					break;
				case 32776:
					output = dnatm.dgpwn(4008);
					break;
				case 32777:
					output = dnatm.dgpwn(3984);
					break;
				default:
					output = state.ToString();
					break;
			}
			return output;
		}

		/// <summary>
		/// Only health codes 5, 20 and 25 have texts; any other code is returned as its decimal
		/// string.
		/// </summary>
		private static string getHealthStateText(ushort healthState)
		{
			string output = "";
			switch (healthState)
			{
				case 5:
					output = dnatm.dgpwn(3993);
					break;
				case 20:
					output = dnatm.dgpwn(3996);
					break;
				case 25:
					output = dnatm.dgpwn(3982);
					break;
				default:
					output = healthState.ToString();
					break;
			}
			return output;
		}

		/// <summary>
		/// Builds text from the first one or two status codes. An empty array gives empty text, and
		/// a null array throws. The first code maps to a text for 2, 3, 5, 10, 11 or 15, and to
		/// empty otherwise. If there is a second code and the first is not 2, text for codes 32768
		/// to 32774 is appended. Example: [3, 32770] gives the text for 3 followed by that for
		/// 32770, [2, 32770] only the text for 2, and [7] empty.
		/// </summary>
		private static string getOperationalStatusText(ushort[] operationalStatus)
		{
			string output = string.Empty;
			if (operationalStatus.Length == 0)
			{
				return output;
			}
			switch (operationalStatus[0])
			{
				case 2:
					output = dnatm.dgpwn(3711);
					break;
				case 3:
					output = dnatm.dgpwn(3682);
					break;
				case 5:
					output = dnatm.dgpwn(3691);
					break;
				case 10:
					output = dnatm.dgpwn(3678);
					break;
				case 11:
					output = dnatm.dgpwn(3654);
					break;
				case 15:
					output = dnatm.dgpwn(3661);
					break;
			}
			if (operationalStatus.Length == 1 || operationalStatus[0] == 2)
			{
				return output;
			}
			switch (operationalStatus[1])
			{
				case 32768:
					output += dnatm.dgpwn(3637);
					break;
				case 32769:
					output += dnatm.dgpwn(3630);
					break;
				case 32770:
					output += dnatm.dgpwn(3587);
					break;
				case 32771:
					output += dnatm.dgpwn(3828);
					break;
				case 32772:
					output += dnatm.dgpwn(3816);
					break;
				case 32773:
					output += dnatm.dgpwn(3801);
					break;
				case 32774:
					output += dnatm.dgpwn(3770);
					break;
			}
			return output;
		}

		/// <summary>
		/// Accepts a boxed DateTime as CIM returns it; null or any other type gives
		/// DateTime.MinValue. ToUniversalTime treats an Unspecified or Local kind as local time.
		/// </summary>
		private static DateTime toDateTimeFromCim(object Value)
		{
			if (Value == null)
			{
				return DateTime.MinValue;
			}
			DateTime? cimValue = Value as DateTime?;
			if (!cimValue.HasValue)
			{
				return DateTime.MinValue;
			}
			DateTime dateTime = cimValue.Value;
			return dateTime.ToUniversalTime();
		}

		/// <summary>
		/// Parses a 25-character DMTF datetime laid out as yyyymmddHHMMSS.mmmmmmsUUU. Only
		/// positions 0 to 13 and the first three fraction digits at 15 to 17 are used, so
		/// microseconds 123456 give 123 ms, and the offset at 18 to 24 is ignored. Any other
		/// length, null or empty gives DateTime.MinValue. Non-numeric fields throw FormatException,
		/// and impossible dates throw ArgumentOutOfRangeException.
		/// </summary>
		private static DateTime toDateTimeFromDmtf(object Value)
		{
			int year;
			int month;
			int day;
			int hour;
			int minute;
			int second;
			int millisecond;

			DateTime result;
			// DateTime.Now is read only to supply the default year.
			DateTime now = DateTime.Now;

			year = now.Year;
			month = 1;
			day = 1;
			hour = 0;
			minute = 0;
			second = 0;
			millisecond = 0;

			if (Value == null)
			{
				return DateTime.MinValue;
			}
			string contents = Value as string;
			if (string.Empty == contents || contents == null)
			{
				return DateTime.MinValue;
			}
			if (contents.Length != 25)
			{
				return DateTime.MinValue;
			}
			string valueField = contents.Substring(0, 4);
			// A field equal to its comparison constant keeps its default: the current year, month
			// and day 1, and zero for each time part.
			if (dnatm.dgpwn(3735) != valueField)
			{
				year = int.Parse(valueField);
			}
			valueField = contents.Substring(4, 2);
			if (dnatm.dgpwn(3736) != valueField)
			{
				month = int.Parse(valueField);
			}
			valueField = contents.Substring(6, 2);
			if (dnatm.dgpwn(3736) != valueField)
			{
				day = int.Parse(valueField);
			}
			valueField = contents.Substring(8, 2);
			if (dnatm.dgpwn(3736) != valueField)
			{
				hour = int.Parse(valueField);
			}
			valueField = contents.Substring(10, 2);
			if (dnatm.dgpwn(3736) != valueField)
			{
				minute = int.Parse(valueField);
			}
			valueField = contents.Substring(12, 2);
			if (dnatm.dgpwn(3736) != valueField)
			{
				second = int.Parse(valueField);
			}
			valueField = contents.Substring(15, 3);
			if (dnatm.dgpwn(3743) != valueField)
			{
				millisecond = int.Parse(valueField);
			}

			// The result has Unspecified kind, so ToUniversalTime converts it as this machine's
			// local time, not by the offset in the string.
			result = new DateTime(year, month, day, hour, minute, second, millisecond);

			return result.ToUniversalTime();
		}

		/// <summary>
		/// Looks up the VM through HyperVUtility.getVirMs and returns the first object related to
		/// it by the given class and association keys, or null when there is none. Throws
		/// PlatformNotSupportedException off Windows.
		/// </summary>
		private static ManagementObject getVirSysMs(string vmName, ManagementScope scope)
		{
			if (!OperatingSystem.IsWindows())
			{
				throw new PlatformNotSupportedException();
			}
			ManagementObject virtualMachine = HyperVUtility.getVirMs(vmName, scope);
			ManagementObjectCollection collection;
			collection = virtualMachine.GetRelated(dnatm.dgpwn(3715), dnatm.dgpwn(3453), null, null, dnatm.dgpwn(3418), dnatm.dgpwn(3398), false, null);
			foreach (ManagementObject item in collection)
			{
				return item;
			}
			return null;
		}

		/// <summary>
		/// Backslashes are doubled first, so the backslashes added before quotes are not doubled
		/// again. Example: a'b becomes a\'b, and c\d becomes c\\d. A null value throws
		/// NullReferenceException; both callers pass only non-empty names.
		/// </summary>
		private static string escapeWqlValue(string value)
		{
			return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
		}
	}
}
