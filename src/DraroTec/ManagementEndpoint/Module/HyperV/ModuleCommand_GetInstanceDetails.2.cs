/*
 * Answers a request for Hyper-V virtual machine summary data. It reads its arguments, declares a
 * fixed set of response columns and queries the host through HyperV_Helper. HandleRequest tries
 * the V2 namespace first unless V1 was asked for, and any failure there moves it to V1. When V1
 * also fails and the command provider is "wmicimv2", it makes one more attempt through
 * Hyper_SummaryVM_Info. Each attempt fills one HyperVData object with host, user, domain and SSH
 * details from the request, then runs summary retrieval followed by memory retrieval on the same
 * result list. On success each VM becomes one row plus namespace, error-text and execution-mode
 * metadata; otherwise the error value is set and an exception carries the collected error
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary>
    /// Module for HyperV
    /// </summary>
    public class ModuleCommand_GetInstanceDetails : RalteBexModuleCIMCommandBase
    {
        /// <summary>
        /// Exposed as this command's Name below.
        /// </summary>
        public static readonly string MODULE_COMMAND_GetInstances = "HyperV_GetInstances";

        public override string Name { get { return MODULE_COMMAND_GetInstances; } }

        /// <summary>
        /// Registered argument whose parsed value HandleRequest hands to HyperVData.SetRetryCount;
        /// unlike the two public names below, it is private to this class.
        /// </summary>
        static readonly string MODULE_ARGUMENT_GetVMData = "GetVMData";

        /// <summary>
        /// Read straight from the request's argument list rather than through its registered
        /// argument object, and only the exact strings "V1" and "V2" are recognised.
        /// </summary>
        public static readonly string MODULE_ARGUMENT_NamespaceVersion = "NamespaceVersion";
        public static readonly string MODULE_ARGUMENT_VMID = "VMID";

        /// <summary>
        /// Constructor
        /// </summary>
        public ModuleCommand_GetInstanceDetails() : base()
        {
            // All three arguments are registered here so the loop in HandleRequest can find
            // GetVMData and VMID by name among CommandArguments.
            CommandArguments.Add(new RalteBexModuleCommandArgument(MODULE_ARGUMENT_GetVMData, false, "Get Vm data", true));
            CommandArguments.Add(new RalteBexModuleCommandArgument(MODULE_ARGUMENT_NamespaceVersion, "Namespace version", false, "Namespace version to use: V1, V2", true));
            CommandArguments.Add(new RalteBexModuleCommandArgument(MODULE_ARGUMENT_VMID, "VM Identifier", false, "", true));
        }

        /// <summary>
        /// Handle RT request
        /// </summary>
        /// <param name="_request">Incoming request</param>
        /// <param name="_responseBuilder">Response</param>
        public override void HandleRequest(CytaTro.Server.DraroTec.DraroTecRequest _request, CytaTro.Server.DraroTec.ResponseBuilder _responseBuilder)
        {
            if (!OperatingSystem.IsWindows())
                throw new PlatformNotSupportedException();
            
            PrepareResponse(_request, _responseBuilder);

            bool succeeded = false;
            bool forceError = false;

            // Called with the raw argument list before the loop below asks each registered
            // argument for its value.
            Initialize(_request.ArgumentList);

            string vmId = "";
            // Stays true when GetVMData is not among the registered arguments; once it is found,
            // any failure to read or parse its value turns it to false, so "yes" gives false while
            // "True" or "true" gives true.
            bool getVmData = true;

            foreach (RalteBexModuleCommandArgument argument in CommandArguments)
            {
                if (argument.ArgumentName == MODULE_ARGUMENT_GetVMData)
                {
                    try
                    {
                        getVmData = bool.Parse(argument.Value(_request.ArgumentList));
                    }
                    catch
                    {
                        getVmData = false;
                    }
                }
                if (argument.ArgumentName == MODULE_ARGUMENT_VMID)
                {
                    try
                    {
                        // A failed read leaves vmId empty, and the empty id is still passed on to
                        // the helpers.
                        vmId = argument.Value(_request.ArgumentList);
                    }
                    catch { }
                }
            }

            // Stays Unknown unless the argument is exactly "V1" or "V2"; the comparison is
            // case-sensitive, so "v2" stays Unknown, and Unknown is treated like V2 below.
            HyperVData.NamespaceVersions namespaceVersion = HyperVData.NamespaceVersions.Unknown;
            if (_request.ArgumentList.ContainsKey(MODULE_ARGUMENT_NamespaceVersion) && _request.ArgumentList[MODULE_ARGUMENT_NamespaceVersion].Equals("V1"))
            {
                namespaceVersion = HyperVData.NamespaceVersions.V1;
            }
            else if (_request.ArgumentList.ContainsKey(MODULE_ARGUMENT_NamespaceVersion) && _request.ArgumentList[MODULE_ARGUMENT_NamespaceVersion].Equals("V2"))
            {
                namespaceVersion = HyperVData.NamespaceVersions.V2;
            }

            // Columns are declared before any row is added, and rows are later filled by position,
            // so this order must match the value order in AddRow.
            _responseBuilder.AddColumn("vmGuid", "vmGuid", typeof(string).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("vmState", "vmState", typeof(string).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("vmName", "vmName", typeof(string).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("vmGuest", "vmGuest", typeof(string).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("vmHost", "vmHost", typeof(string).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("vmTotalTime", "vmTotalTime", typeof(long).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("Processors", "Processors", typeof(string).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("VirtualSystemIdentifier", "VirtualSystemIdentifier", typeof(string).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("Notes", "Notes", typeof(string).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("ProcessorCount", "ProcessorCount", typeof(long).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("SecureBoot", "SecureBoot", typeof(bool).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("TotalCommittedMemory", "TotalCommittedMemory", typeof(long).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("MaximumCommittedMemory", "MaximumCommittedMemory", typeof(long).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("MinimumCommittedMemory", "MinimumCommittedMemory", typeof(long).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("CurrentCommittedMemory", "CurrentCommittedMemory", typeof(long).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("IsManaged", "IsManaged", typeof(string).TypeHandle, true, false, false);
            _responseBuilder.AddColumn("_hostname", "_hostname", typeof(string).TypeHandle, true, false, false);
            
            HyperVData data = new HyperVData();
            data.SetHyperVHostName(_request.Hostname);
            // User and domain are both derived from the same SSH username through HyperVData's own
            // helpers.
            data.SetUserName(HyperVData.GetUserName(_request.SSHUsername));
            data.SetDomainName(HyperVData.GetDomainName(_request.SSHUsername));
            data.SetSSHHostName(_request.SSHHostname);
            // The parsed GetVMData flag is passed here as a bool and has no other use in this
            // method.
            data.SetRetryCount(getVmData);
            data.NamespaceVersion = namespaceVersion;
            List<VM_SummaryInformation> _result = new List<VM_SummaryInformation>();
            
            string wmiErrorMessage = "";
            // V2 is tried for both V2 and Unknown; only an explicit V1 skips straight to the V1
            // block.
            if (data.NamespaceVersion != HyperVData.NamespaceVersions.V1)
            {
                try
                {
                    data.NamespaceVersion = HyperVData.NamespaceVersions.V2;

                    try
                    {
                        // A failure in the summary call is caught here and only appended to
                        // wmiErrorMessage, so the run still goes on to the memory call with
                        // whatever _result holds; only exceptions outside this inner try reach the
                        // catches below.
                        _result = HyperV_Helper.Hyper_SummaryVM(CommandProvider, data, _request, vmId, out wmiErrorMessage);
                    }
                    catch (Exception _ex)
                    {
                        wmiErrorMessage += $"... can't get Vm data from Wmi: ({_ex}): ...";
                    }
                    HyperV_Helper.Hyper_MemoryVM(CommandProvider, data, _request, _result);
                    
                    // Reached only when the memory call did not throw; the version stays V2, so
                    // the V1 block below is skipped.
                    succeeded = true;
                }
                catch (System.Management.ManagementException _me)
                {
                    // Set for every ManagementException, not only the invalid-namespace case, so
                    // the check after this block still moves the request to V1 even when no
                    // warning was written.
                    forceError = true;
                    // "Invalid Namespace" (-2147217394 (0x8004100E)). Namespace not found or not supported on the target machine
                    if ((int)_me.ErrorCode == -2147217394)
                    {
                        // fallback to MSVM_ namespace
                        data.NamespaceVersion = HyperVData.NamespaceVersions.V1;
                        _responseBuilder.AddWarningMessage(string.Concat("Exception: fallback to MSVM_ namespace: ('", _me.ToString(), "') ..."));
                    }
                }
                catch (Exception _ex)
                {
                    forceError = true;
                    data.NamespaceVersion = HyperVData.NamespaceVersions.V1;
                    _responseBuilder.AddWarningMessage(string.Concat("Exception: fallback to MSVM_ namespace: ('", _ex.ToString(), "') ..."));
                }
            }

            // Guarantees the V1 attempt after any V2 failure, whatever the catch above did to the
            // version.
            if (forceError)
                data.NamespaceVersion = HyperVData.NamespaceVersions.V1;

            if (data.NamespaceVersion == HyperVData.NamespaceVersions.V1)
            {
                try
                {
                    try
                    {
                        _result = HyperV_Helper.Hyper_SummaryVM(CommandProvider, data, _request, vmId, out wmiErrorMessage);
                    }
                    catch (Exception _ex)
                    {
                        wmiErrorMessage += $"... can't get Vm data from Wmi: ({_ex}): ...";
                    }
                    HyperV_Helper.Hyper_MemoryVM(CommandProvider, data, _request, _result);

                    succeeded = true;
                }
                catch (Exception _ex)
                {
                    // This last attempt runs only for the wmicimv2 provider and uses
                    // Hyper_SummaryVM_Info, which takes no provider argument.
                    if (Equals(CommandProvider, "wmicimv2"))
                    {
                        string infoErrorMessage = "";
                        // An exception from this call is not caught here and leaves HandleRequest
                        // directly.
                        _result = HyperV_Helper.Hyper_SummaryVM_Info(data, _request, vmId, out infoErrorMessage);
                        try
                        {
                            HyperV_Helper.Hyper_MemoryVM(CommandProvider, data, _request, _result);
                            succeeded = true;
                        }
                        catch (Exception)
                        {
                            // Unknown marks that no namespace worked; succeeded stays false, so
                            // the error path below runs.
                            data.NamespaceVersion = HyperVData.NamespaceVersions.Unknown;
                            // The warning quotes the earlier V1 exception _ex, not the one thrown
                            // by the memory call.
                            _responseBuilder.AddWarningMessage(string.Concat("Exception: no Namespace found to query: ('", _ex.ToString(), "') ..."));
                        }
                    }
                    else
                    {
                        data.NamespaceVersion = HyperVData.NamespaceVersions.Unknown;
                        _responseBuilder.AddWarningMessage(string.Concat("Exception: no Namespace found to query: ('", _ex.ToString(), "') ..."));
                    }
                }
            }

            if (succeeded)
            {
                // Each VM gives one row; an empty result still counts as success and produces zero
                // rows.
                foreach (VM_SummaryInformation vm in _result)
                {
                    string resultProcessors = "";
                    // History entries are joined with colons, so 10, 20 and 5 become "10:20:5"; a
                    // null history gives an empty string.
                    if (vm.ProcessorLoadHistory != null)
                        resultProcessors = string.Join(":", vm.ProcessorLoadHistory);

                    // Values are bound to columns by position, 17 values for 17 columns:
                    // InstanceID goes to vmGuid (or the requested vmId when InstanceID is empty),
                    // Heartbeat to vmState, Version to vmName, and so on down to the request
                    // hostname in _hostname.
                    _responseBuilder.AddRow([
                    string.IsNullOrEmpty(vm.InstanceID) ? vmId : vm.InstanceID, vm.Heartbeat,
                        vm.Version, vm.GuestOperatingSystem, vm.Generation, vm.AvailableMemoryBuffer, resultProcessors,
                        vm.CreationTime, vm.Notes, vm.ProcessorLoad, vm.DynamicMemoryEnabled,
                        vm.StartupMemory, vm.MaximumMemory, vm.MinimumMemory, vm.AssignedMemory, vm.MemoryStatus,
                    _request.Hostname]);
                }
                // Reports the namespace that produced the data as "V1" or "V2".
                _responseBuilder.AddMetadata(MODULE_ARGUMENT_NamespaceVersion, MapNamespaceVersion(data.NamespaceVersion));
                _responseBuilder.AddMetadata("WMIErrorMessage", wmiErrorMessage);
                _responseBuilder.RowCount = _result.Count;
                // True only when both SSH username and SSH hostname are exactly empty strings; a
                // null in either makes it false.
                var mode = _request.SSHUsername == string.Empty && _request.SSHHostname == string.Empty;
                _responseBuilder.AddMetadata("ExecutionMode", mode.ToString());

                _responseBuilder.ErrorValue = 0;
            }
            else
            {
                // The exception text appends the joined response error messages directly after the
                // fixed prefix, with no separator.
                _responseBuilder.ErrorValue = -3;
                string addErrorMessage = GetCIMErrorMessage(_responseBuilder);

                throw new Exception("TelroDor command execution failed" + addErrorMessage);
            }
        }
        
        /// <summary>
        /// Looks up one VM's hyper-threading setting in data shaped like
        /// ObtainHyperVPerformanceData's output. Host names match after trimming and lower-casing,
        /// VM ids must match exactly, the first match wins, and an empty string is returned when
        /// none matches.
        /// </summary>
        object TranslateHyperThreading(string actualHostName, string vmID, List<HyperVPerformance> hyperVPerformanceData)
        {
            foreach (HyperVPerformance performance in hyperVPerformanceData)
            {
                if (performance.HostName.Trim().ToLower().Equals(actualHostName.Trim().ToLower()) && performance.VmId.Equals(vmID))
                    return performance.HyperThreadingSetting;
            }
            return "";
        }
        
        /// <summary>
        /// Joins the response's error messages with " :: [" between them, so "a" and "b" give "a ::
        /// [b"; any exception while reading them yields an empty string.
        /// </summary>
        string GetCIMErrorMessage(CytaTro.Server.DraroTec.ResponseBuilder _responseBuilder)
        {
            var messages = "";
            try
            {
                messages = string.Join(" :: [", _responseBuilder.ErrorMessages.ToArray());
            }
            catch (Exception)
            { }
            return messages;
        }
        
        /// <summary>
        /// Turns the enum into the same "V1"/"V2" text accepted as input, plus "Unknown"; any other
        /// enum value throws.
        /// </summary>
        string MapNamespaceVersion(HyperVData.NamespaceVersions vmNamespaceVersion)
        {
            switch (vmNamespaceVersion)
            {
                case HyperVData.NamespaceVersions.Unknown:
                {
                    return "Unknown";
                }
                case HyperVData.NamespaceVersions.V1:
                {
                    return "V1";
                }
                case HyperVData.NamespaceVersions.V2:
                {
                    return "V2";
                }
                default:
                    throw new Exception("No valid Exception message");
            }
        }

        /// <summary>
        /// Runs the embedded HyperVPerformanceScript through a nested request and turns each row of
        /// its "Objects" table into a HyperVPerformance record.
        /// </summary>
        List<HyperVPerformance> ObtainHyperVPerformanceData(string _hostName, CytaTro.Server.DraroTec.DraroTecRequest _request)
        {
            string _sshCommand = Properties.Resources.HyperVPerformanceScript;
            // The {VMMSBINARYPATH} placeholder in the script is filled with the host name passed
            // in.
            _sshCommand = _sshCommand.Replace("{VMMSBINARYPATH}", _hostName);
            // The nested request copies the caller's identity, SSH credentials, hostnames and
            // message switches, so the script runs against the same target.
            CytaTro.Server.DraroTec.DraroTecRequest _sshRequest = new CytaTro.Server.DraroTec.DraroTecRequest();
            _sshRequest.SourceModule = _request.SourceModule;
            _sshRequest.TargetModule = _request.TargetModule;
            _sshRequest.Username = _request.Username;
            _sshRequest.SSHUsername = _request.SSHUsername;
            _sshRequest.SSHPassword = _request.SSHPassword;
            _sshRequest.SSHHostname = _request.SSHHostname;
            _sshRequest.InformationalMessagesEnabled = _request.InformationalMessagesEnabled;
            _sshRequest.Hostname = _request.Hostname;
            _sshRequest.WarningMessagesEnabled = _request.WarningMessagesEnabled;
            _sshRequest.ErrorMessagesEnabled = _request.ErrorMessagesEnabled;
            _sshRequest.Message = _request.Message;
            _sshRequest.Module = _request.Module;

            // Command carries the script text and Result is set to "String".
            _sshRequest.ArgumentList.Add("Command", _sshCommand);
            _sshRequest.ArgumentList.Add("Result", "String");

            DraroTec.ManagementEndpoint.Server.BradeVanServiceImpl _service =
                new ();
            CytaTro.Server.DraroTec.DraroTecResponse _response =
                new CytaTro.Server.DraroTec.DraroTecResponse();
            CytaTro.Server.DraroTec.DraroTecSingleResponse _singleResponse =
                _service.HandleRequest(_sshRequest, _response);

            List<HyperVPerformance> _result = new List<HyperVPerformance> { };
            // A null single response aborts, with the response status in the message.
            if (_singleResponse == null)
                throw new Exception($"Exception: meanwhile obtaining data about Hyper-V registry key index: '{_response.ResponseStatus.ToString()}' ...");

            foreach (CytaTro.Utils.RUDataRow _row in _singleResponse.DataTable["Objects"].Rows)
            {
                HyperVPerformance _hypervperformanceData = new HyperVPerformance();
                // Cells are read by position: 0 is the host name, 1 the VM id and 2 the
                // hyper-threading setting; null cells become empty strings.
                _hypervperformanceData.HostName = (_row[0] ?? "").ToString();
                _hypervperformanceData.VmId = (_row[1] ?? "").ToString();
                _hypervperformanceData.HyperThreadingSetting = (_row[2] ?? "").ToString();
                _result.Add(_hypervperformanceData);
            }

            return _result;
        }
    }
}
