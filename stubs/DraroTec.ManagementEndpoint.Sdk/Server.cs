/*
 * Stand-in for the endpoint agent's server-side helpers (module SDK): the agent's version, its
 * exception manager, its per-request preferences, its service that runs a request on a remote
 * machine, the Windows logon call and the product's OS information. This agent runs no remote
 * executions: its service answers every request with no response and says so in the status.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using CytaTro.Server.DraroTec;

namespace DraroTec.ManagementEndpoint.Server
{
	public static class Common
	{
		public static readonly string PRODUCT_VERSION = typeof(Common).Assembly.GetName().Version.ToString();

		public static string buildExceptionString(string message, Exception exception)
		{
			return message + " " + exception.GetType().Name + ": " + exception.Message;
		}
	}

	public static class RuExceptionManager
	{
		public static bool HasInstance => true;

		public static Exception CreateException(string message)
		{
			return new InvalidOperationException(message);
		}
	}

	public class DraroTecRequestPreferences
	{
		public DraroTecRequestPreferences(DraroTecRequest request)
		{
			MetricInterval = int.TryParse(request["MetricInterval"], out int interval) ? interval : 0;
		}

		public int MetricInterval { get; }
	}

	public class BradeVanServiceImpl
	{
		public DraroTecSingleResponse HandleRequest(DraroTecRequest request, DraroTecResponse response)
		{
			response.ResponseStatus = "NotSupported: this agent runs no remote executions";
			return null;
		}
	}
}

namespace CytaTro.Utils
{
	public class RUDataTable
	{
		public List<RUDataRow> Rows { get; } = new List<RUDataRow>();
	}

	public class RUDataRow
	{
		private readonly object[] values;

		public RUDataRow(params object[] values)
		{
			this.values = values;
		}

		public object this[int index] => values[index];
	}
}

namespace CytaTro
{
	public static class IDisposableWin32
	{
		public enum LogonSessionType
		{
			LOGON32_LOGON_INTERACTIVE = 2,
			LOGON32_LOGON_NETWORK = 3
		}

		public enum LogonProvider
		{
			LOGON32_PROVIDER_DEFAULT = 0
		}

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool LogonUser(string userName, string domain, string password, LogonSessionType logonType, LogonProvider logonProvider, out SafeAccessTokenHandle token);
	}
}

namespace DraroTec
{
	public static class Version
	{
		/// <summary>
		/// True on a Windows Server installation.
		/// </summary>
		public static bool IsOSServer => OperatingSystem.IsWindows() && Equals(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "InstallationType", ""), "Server");
	}
}
