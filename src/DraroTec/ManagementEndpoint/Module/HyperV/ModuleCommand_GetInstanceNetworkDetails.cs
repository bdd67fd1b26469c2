/*
 * Answers one network-details request against a virtualization host. It reads the request
 * arguments, registers seven string columns, and then queries adapter data through
 * HyperV_Helper.Hyper_NetworkVM, first under namespace V2 and, after any failure there, under V1. The
 * namespace to use travels in the shared HyperVData object, and that value is the only thing that
 * differs between the two query calls. On success it writes one row per adapter and records the
 * namespace that worked. If both attempts fail, it sets exit code -3 and throws with the probe
 * version.
 */
using DraroTec.ManagementEndpoint.Server;
using CytaTro.Server.DraroTec;
using CytaTro.Utils;
using System;
using System.Collections.Generic;
using System.Management;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
	public class ModuleCommand_GetInstanceNetworkDetails : RalteBexModuleCIMCommandBase
	{
		/// <summary>
		/// Builds text of the form PRODUCT_VERSION + "-r" + ProbeVersionSource; if reading either
		/// throws, the empty string is returned, so the failure message can still be composed.
		/// </summary>
		private string buildProbeVersionString(ResponseBuilder responseBuilder)
		{
			string probeVersion = "";
			try
			{
				probeVersion = $"{Common.PRODUCT_VERSION}-r{responseBuilder.ProbeVersionSource}";
			}
			catch(Exception)
			{
			}

			return probeVersion;
		}

		/// <summary>
		/// Maps the enum to the lower-case text stored as extended data; it is only reached after a
		/// successful query, and values outside the three listed cases throw.
		/// </summary>
		private string buildNamespaceVersionString(HyperVData.NamespaceVersions namespaceVersion)
		{
			switch (namespaceVersion)
			{
				case HyperVData.NamespaceVersions.Unknown:
					return "unknown";
				case HyperVData.NamespaceVersions.V1:
					return "v1";
				case HyperVData.NamespaceVersions.V2:
					return "v2";
				default:
					throw new Exception("¯\\_(ツ)_/¯");
			}
		}

		public override string Name
		{
			get
			{
				return MODULE_COMMAND_GetInstances;
			}
		}

		#region Deklarationen
		public static readonly string MODULE_COMMAND_GetInstances = "getInstances";

		private static readonly string MODULE_ARGUMENT_DisplayName = "DISPLAY_NAME_PARAM";

		public static readonly string MODULE_ARGUMENT_NamespaceVersion = "Module_Argument_NamespaceVersion";
		public static readonly string MODULE_ARGUMENT_VMID = "Module_Argument_VMID";
		#endregion

		public ModuleCommand_GetInstanceNetworkDetails()
		{
			// The constructor passes "auto" for NamespaceVersion and an empty string for VMID.
			this.CommandArguments.Add(new RoyalManagementEndpointModuleCommandArgumentDISPLAY_NAME(MODULE_ARGUMENT_DisplayName, false, nameof (MODULE_ARGUMENT_DisplayName), true));
			this.CommandArguments.Add(new RalteBexModuleCommandArgument(MODULE_ARGUMENT_NamespaceVersion, nameof (MODULE_ARGUMENT_NamespaceVersion), false, "auto", true));
			this.CommandArguments.Add(new RalteBexModuleCommandArgument(MODULE_ARGUMENT_VMID, nameof (MODULE_ARGUMENT_VMID), false, "", true));
		}

		public override void HandleRequest(DraroTecRequest request, ResponseBuilder responseBuilder)
		{
			if (!RuExceptionManager.HasInstance)
			{
				throw RuExceptionManager.CreateException("Central exception manager was deleted, please contact support");
			}

			PreHandleRequestCheck(request, responseBuilder);

			bool discoveryOk = false;
			bool v2Failed = false;

			// Cached results stay valid for the request's metric interval.
			this.CurrentCacheValidityInSeconds = new DraroTecRequestPreferences(request).MetricInterval;

			string vmId = "";
			bool temporaryDiscovery = true;

			// The DISPLAY_NAME_PARAM value is parsed as a boolean into temporaryDiscovery,
			// becoming false when it is not "true" or "false" in any casing. The VMID value goes
			// into vmId, which is what the query receives, and stays empty if getValue
			// throws.
			foreach (RalteBexModuleCommandArgument argument in CommandArguments)
			{
				if (argument.Name == MODULE_ARGUMENT_DisplayName)
				{
					try
					{
						temporaryDiscovery = bool.Parse(argument.getValue(request));
					}
					catch
					{
						temporaryDiscovery = false;
					}
				}
				else if (argument.Name == MODULE_ARGUMENT_VMID)
				{
					try
					{
						vmId = argument.getValue(request);
					}
					catch
					{
					}
				}
			}

			// The version is read straight from the request, not through the argument list.
			// Anything other than exactly "v1" or "v2", such as "auto" or a missing key, stays
			// Unknown.
			HyperVData.NamespaceVersions namespaceVersion = HyperVData.NamespaceVersions.Unknown;
			if (request.ContainsKey(MODULE_ARGUMENT_NamespaceVersion) && request[MODULE_ARGUMENT_NamespaceVersion] == "v1")
			{
				namespaceVersion = HyperVData.NamespaceVersions.V1;
			}
			else if (request.ContainsKey(MODULE_ARGUMENT_NamespaceVersion) && request[MODULE_ARGUMENT_NamespaceVersion] == "v2")
			{
				namespaceVersion = HyperVData.NamespaceVersions.V2;
			}

			// AddRow below must supply its values in this same column order.
			responseBuilder.AddColumn("MGTarget", "MGTarget", typeof(string), true, false, false);
			responseBuilder.AddColumn("Target", "Target", typeof(string), true, false, false);
			responseBuilder.AddColumn("Peer", "Peer", typeof(string), true, false, false);
			responseBuilder.AddColumn("Link_Speed", "Link_Speed", typeof(string), true, false, false);
			responseBuilder.AddColumn("Bits_Received", "Bits_Received", typeof(string), true, false, false);
			responseBuilder.AddColumn("Bits_Sent", "Bits_Sent", typeof(string), true, false, false);
			responseBuilder.AddColumn("MarvinProbeInstance", "MarvinProbeInstance", typeof(string), true, false, false);

			HyperVData hyperVData = new HyperVData();
			
			hyperVData.DomainPath = request.Domain;
			hyperVData.Host = request.Host;
			hyperVData.User = request.Username;
			hyperVData.Pass = request.Password;
			hyperVData.TemporaryDiscovery = temporaryDiscovery;
			hyperVData.NamespaceVersion = namespaceVersion;

			List<VM_NetworkInformation> hyperVNetworkInformation = null;

			// Both Unknown and V2 try V2 first; only an explicit "v1" skips this block.
			if(hyperVData.NamespaceVersion != HyperVData.NamespaceVersions.V1)
			{
				try
				{
					hyperVData.NamespaceVersion = HyperVData.NamespaceVersions.V2;
					hyperVNetworkInformation = HyperV_Helper.Hyper_NetworkVM(hyperVData, request, vmId, CommandProvider);
					discoveryOk = true;
				}
				catch(ManagementException e)
				{
					v2Failed = true;
					// Only InvalidNamespace adds a message here; other ManagementException codes
					// fall back silently through v2Failed below.
					if (e.ErrorCode == ManagementStatus.InvalidNamespace)
					{
						hyperVData.NamespaceVersion = HyperVData.NamespaceVersions.V1;
						responseBuilder.addMessage(Common.buildExceptionString($"Tried to connect using namespace v2, but machine '{hyperVData.Host}' doesn't support it, falling back to v1.", e));
					}
				}
				catch (Exception e)
				{
					v2Failed = true;
					hyperVData.NamespaceVersion = HyperVData.NamespaceVersions.V1;
					responseBuilder.addMessage(Common.buildExceptionString($"Tried to connect using namespace v2, but machine '{hyperVData.Host}' had an unknown issue, falling back to v1.", e));
				}
			}

			// Every V2 failure ends as V1 here, so the V1 attempt runs exactly when V2 was skipped
			// or failed; a V2 success leaves v2Failed false and skips it.
			if (v2Failed) {
				hyperVData.NamespaceVersion = HyperVData.NamespaceVersions.V1;
			}

			if (hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V1)
			{
				try
				{
					hyperVNetworkInformation = HyperV_Helper.Hyper_NetworkVM(hyperVData, request, vmId, CommandProvider);
					discoveryOk = true;
				}
				catch (Exception e)
				{
					// Unknown records that neither namespace answered, and because discoveryOk
					// stays false, the failure branch runs.
					hyperVData.NamespaceVersion = HyperVData.NamespaceVersions.Unknown;
					responseBuilder.addMessage(Common.buildExceptionString($"Tried to connect using namespace v2, but machine '{hyperVData.Host}' had an unknown issue, falling back to v1.", e));
				}
			}

			if (discoveryOk)
			{
				foreach(VM_NetworkInformation n in hyperVNetworkInformation)
				{
					// The last column carries the proxy agent id.
					responseBuilder.AddRow(new object[]
					{
						n.InstanceID,
						n.IPAddresses,
						n.Subnets,
						n.DefaultGateways,
						n.DNSServers,
						n.DHCPEnabled,
						request.ProxyAgentId
					});
				}

				responseBuilder.SetExtendedData(MODULE_ARGUMENT_NamespaceVersion, buildNamespaceVersionString(hyperVData.NamespaceVersion));
				// The result count is 1 however many adapter rows were added.
				responseBuilder.SetMarvinResultCount(1L);
				// This is true only when both the VMID and DISPLAY_NAME_PARAM request values are
				// non-empty, and it is stored as "True" or "False".
				bool displayNameGiven = (request[MODULE_ARGUMENT_VMID] != string.Empty && request[MODULE_ARGUMENT_DisplayName] != string.Empty);
				responseBuilder.SetExtendedData("DISPLAY_NAME", displayNameGiven.ToString());
				responseBuilder.SetRemoteExecutionExitCode(0);
			}
			else
			{
				// The exit code is set before the throw, so the response carries -3 even though
				// the method ends with an exception.
				responseBuilder.SetRemoteExecutionExitCode(-3);
				var probeVersion = buildProbeVersionString(responseBuilder);
				throw new Exception("Failed to query network details. Connection to target machine has failed. Check credentials and namespace configuration. ProbeVersion: " + probeVersion);
			}
		}
	}
}
