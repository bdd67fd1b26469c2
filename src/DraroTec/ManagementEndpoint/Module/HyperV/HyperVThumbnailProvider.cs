/*
 * Fetches a small screenshot of a virtual machine from a host's management service and returns it
 * as a Base64-encoded PNG. GetThumbnail picks a CIM path or a System.Management path. Each path
 * finds the service object, the machine named by vmId and an associated setting, then invokes a
 * method with height, width and that setting, and passes the raw 16-bit RGB565 pixels it returns
 * to ConvertToImage. The rest of the file holds console callbacks for CIM operations, an observer
 * that gathers streamed CIM method results, a LogonUser credential check, a user-name splitter and
 * a flag-carrying method descriptor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Options;
using CytaTro.Server.DraroTec;
using DraroTec.Modules;
using DraroTec.Modules.Helper.CIM;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
	[SupportedOSPlatform("Windows")]
	internal class HyperVThumbnailProvider
	{
		/// <summary>
		/// Namespace template used whenever the data's version is not V2. The CIM path formats it
		/// with the request's computer name, while the WMI path passes it unformatted to
		/// CreateManagementScope.
		/// </summary>
		private static readonly string namespaceV1 = pfcxw.agjxr(8125);

		private static readonly string namespaceV2 = pfcxw.agjxr(8083);

		/// <summary>
		/// Uses CIM when mode equals one specific value or when Utils reports a network CIM
		/// session; every other case falls back to WMI.
		/// </summary>
		public static string GetThumbnail(HyperVData data, DraroTecRequest request, string vmId, string mode, int height, int width)
		{
			// The doubled negation is an equality test. String == compares values, so a mode with
			// the same text but a different reference still selects CIM.
			if (!(mode != pfcxw.agjxr(15392)) || Utils.IsNetworkCimSessionAvailable())
			{
				return GetThumbnailCim(data, request, vmId, height, width);
			}
			return GetThumbnailWmi(data, request, vmId, height, width);
		}

		/// <summary>
		/// Height and width are narrowed to ushort for the method call, but ConvertToImage keeps
		/// the int values. Each must therefore stay within 0 to 65535; 70000 would be sent as 4464
		/// while the bitmap would still be 70000 wide.
		/// </summary>
		public static string GetThumbnailCim(HyperVData data, DraroTecRequest request, string vmId, int height, int width)
		{
			string namespacePath = string.Format((data.namespaceVersion != HyperVData.NamespaceVersions.V2) ? namespaceV1 : namespaceV2, request.ComputerName);
			// The session is created before the try, so the finally disposes it whether the query
			// and invocation succeed or throw.
			CimSession cimSession = Utils.CreateCimSession(request);
			try
			{
				IEnumerable<CimInstance> services = Utils.QueryInstances(cimSession, namespacePath, pfcxw.agjxr(7470));
				CimInstance managementService = null;
				// This loop keeps the last instance returned, not the first, and leaves null when
				// the query yields nothing.
				foreach (CimInstance service in services)
				{
					managementService = service;
				}
				// vmId is spliced as is between two fixed query fragments.
				IEnumerable<CimInstance> machines = Utils.QueryInstances(cimSession, namespacePath, string.Concat(pfcxw.agjxr(7653), vmId, pfcxw.agjxr(7614)));
				CimInstance virtualMachine = null;
				foreach (CimInstance machine in machines)
				{
					virtualMachine = machine;
				}
				// The first argument is a separate namespace string, not namespacePath. The loop
				// below keeps only the first associated instance.
				IEnumerable<CimInstance> settings = cimSession.EnumerateAssociatedInstances(pfcxw.agjxr(7612), virtualMachine, pfcxw.agjxr(7575), pfcxw.agjxr(7564), pfcxw.agjxr(7763), pfcxw.agjxr(7740));
				CimInstance targetSetting = null;
				foreach (CimInstance setting in settings)
				{
					targetSetting = setting;
					break;
				}
				CimMethodParametersCollection cimMethodParametersCollection = new CimMethodParametersCollection();
				CimMethodParameter heightParameter = CimMethodParameter.Create(pfcxw.agjxr(7705), (ushort)height, CimFlags.None);
				CimMethodParameter widthParameter = CimMethodParameter.Create(pfcxw.agjxr(7712), (ushort)width, CimFlags.None);
				// The setting is passed as a CIM reference rather than by value.
				CimMethodParameter targetParameter = CimMethodParameter.Create(pfcxw.agjxr(7700), targetSetting, CimType.Reference, CimFlags.None);
				cimMethodParametersCollection.Add(heightParameter);
				cimMethodParametersCollection.Add(widthParameter);
				cimMethodParametersCollection.Add(targetParameter);
				CimMethodResult cimMethodResult = cimSession.InvokeMethod(managementService, pfcxw.agjxr(7690), cimMethodParametersCollection);
				uint returnValue = (uint)cimMethodResult.ReturnValue.Value;
				// Any nonzero code throws with the code appended, including 4096, which the WMI
				// path treats as a pending job.
				if (returnValue != 0)
				{
					throw new Exception($"{pfcxw.agjxr(7917)}{returnValue}");
				}
				byte[] imageData = (byte[])cimMethodResult.OutParameters[pfcxw.agjxr(7846)].Value;
				string result = ConvertToImage(imageData, width, height);
				// These disposals run only when no exception was thrown above; the session in the
				// finally is disposed on both paths.
				if (managementService != null)
				{
					managementService.Dispose();
				}
				if (virtualMachine != null)
				{
					virtualMachine.Dispose();
				}
				return result;
			}
			finally
			{
				if (cimSession != null)
				{
					cimSession.Dispose();
				}
			}
		}

		public static string GetThumbnailWmi(HyperVData data, DraroTecRequest request, string vmId, int height, int width)
		{
			// Runtime guard: on any other OS the method throws before touching System.Management.
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				throw new PlatformNotSupportedException();
			}
			ManagementScope managementScope = Utils.CreateManagementScope(request, (data.namespaceVersion != HyperVData.NamespaceVersions.V2) ? namespaceV1 : namespaceV2);
			ManagementObject managementService = Utils.GetServiceObject(managementScope, pfcxw.agjxr(7852));
			ManagementObject computerSystem = Utils.GetTargetComputer(vmId, managementScope);
			// Only the first related object is used as the setting.
			ManagementObjectCollection managementObjectCollection = computerSystem.GetRelated(pfcxw.agjxr(7816), pfcxw.agjxr(8042), null, null, pfcxw.agjxr(8003), pfcxw.agjxr(7991), false, null);
			ManagementObject setting = null;
			foreach (ManagementObject managementObject in managementObjectCollection)
			{
				setting = managementObject;
				break;
			}
			ManagementBaseObject inParameters = managementService.GetMethodParameters(pfcxw.agjxr(7974));
			inParameters[pfcxw.agjxr(7961)] = height;
			inParameters[pfcxw.agjxr(8163)] = width;
			// The setting is passed by its object path string, while height and width go in as
			// plain ints.
			inParameters[pfcxw.agjxr(8190)] = setting.Path.Path;
			ManagementBaseObject outParameters = managementService.InvokeMethod(pfcxw.agjxr(7974), inParameters, null);
			byte[] imageData = null;
			// Code 0 means the pixel data is already in the out parameters. Code 4096 waits on a
			// job through Utils.JobCompleted.
			switch ((uint)outParameters[pfcxw.agjxr(7946)])
			{
			case 0u:
				imageData = (byte[])outParameters[pfcxw.agjxr(8151)];
				break;
			case 4096u:
				if (Utils.JobCompleted(outParameters, managementScope))
				{
					// If JobCompleted returns false, imageData stays null and Marshal.Copy in
					// ConvertToImage throws ArgumentNullException.
					imageData = (byte[])outParameters[pfcxw.agjxr(8151)];
				}
				break;
			default:
			{
				// Every other code throws, with the code appended to the message.
				uint returnValue = (uint)outParameters[pfcxw.agjxr(7946)];
				throw new Exception($"{pfcxw.agjxr(8157)}{returnValue}");
			}
			}
			// Disposal happens here only after a successful switch; any exception earlier leaves
			// these objects to the finalizer.
			inParameters.Dispose();
			outParameters.Dispose();
			setting.Dispose();
			computerSystem.Dispose();
			managementService.Dispose();
			return ConvertToImage(imageData, width, height);
		}

		/// <summary>
		/// RGB565 uses two bytes per pixel, so exactly width*height*2 bytes are copied; 80 by 60
		/// needs 9600 bytes. A shorter array makes Marshal.Copy throw ArgumentOutOfRangeException.
		/// </summary>
		private static string ConvertToImage(byte[] pixels, int width, int height)
		{
			Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format16bppRgb565);
			Rectangle rectangle = new Rectangle(0, 0, width, height);
			BitmapData bitmapData = bitmap.LockBits(rectangle, ImageLockMode.WriteOnly, PixelFormat.Format16bppRgb565);
			// The bytes are written as one contiguous block from Scan0, so the source is read as
			// rows packed back to back.
			Marshal.Copy(pixels, 0, bitmapData.Scan0, width * height * 2);
			bitmap.UnlockBits(bitmapData);
			string result = "";
			Stream stream = ToStream(bitmap, ImageFormat.Png);
			try
			{
				byte[] bytes;
				// The PNG stream is copied into a second MemoryStream only to obtain its bytes
				// with ToArray before Base64 encoding.
				using (MemoryStream memoryStream = new MemoryStream())
				{
					stream.CopyTo(memoryStream);
					bytes = memoryStream.ToArray();
				}
				result = Convert.ToBase64String(bytes);
			}
			finally
			{
				if (stream != null)
				{
					stream.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Rewinding to zero is what lets the caller's CopyTo read the saved image; without it
		/// CopyTo would copy nothing. The caller owns and must dispose the returned stream.
		/// </summary>
		public static Stream ToStream(Image image, ImageFormat format)
		{
			MemoryStream memoryStream = new MemoryStream();
			image.Save(memoryStream, format);
			memoryStream.Position = 0L;
			return memoryStream;
		}
	}
	/// <summary>
	/// Static console handlers for CIM operation events; the private constructor prevents
	/// instances.
	/// </summary>
	internal class CimOperationCallbacks
	{
		private CimOperationCallbacks()
		{
		}

		public static void WriteMessage(uint channel, string message)
		{
			Console.WriteLine(pfcxw.agjxr(9824));
			// Only the channel and message are printed.
			Console.WriteLine(string.Format(pfcxw.agjxr(9782), channel, message));
		}

		public static void WriteProgress(string activity, string currentOperation, string statusDescription, uint percentageCompleted, uint secondsRemaining)
		{
			Console.WriteLine(pfcxw.agjxr(9966));
			// The activity argument is not written; the operation, status, percentage and seconds
			// are.
			Console.WriteLine(string.Format(pfcxw.agjxr(9904), currentOperation, statusDescription, percentageCompleted, secondsRemaining));
		}

		/// <summary>
		/// The error instance's contents are not printed, and the handler answers Yes.
		/// </summary>
		public static CimResponseType WriteError(CimInstance errorInstance)
		{
			Console.WriteLine(pfcxw.agjxr(10037));
			Console.WriteLine(pfcxw.agjxr(10029));
			return CimResponseType.Yes;
		}

		/// <summary>
		/// The prompt text is printed and Yes is returned whatever the prompt type.
		/// </summary>
		public static CimResponseType PromptUser(string message, CimPromptType promptType)
		{
			Console.WriteLine(pfcxw.agjxr(9994));
			Console.WriteLine(pfcxw.agjxr(10210), message);
			return CimResponseType.Yes;
		}
	}
	/// <summary>
	/// GetResult blocks until OnCompleted or OnError signals the event, then returns the collected
	/// instances and the last request state seen.
	/// </summary>
	internal class CimMethodResultObserver : IObserver<CimMethodResultBase>, IDisposable
	{
		private readonly ManualResetEventSlim completedEvent = new ManualResetEventSlim(initialState: false);

		private readonly List<CimInstance> instances = new List<CimInstance>();

		/// <summary>
		/// Stays Failed unless some OnNext result carries the state property.
		/// </summary>
		private RequestStateEnum requestState = RequestStateEnum.Failed;

		private bool disposed;

		public virtual void OnCompleted()
		{
			completedEvent.Set();
		}

		public virtual void OnError(Exception exception)
		{
			Console.WriteLine(pfcxw.agjxr(9533), exception.Message);
			completedEvent.Set();
		}

		public virtual void OnNext(CimMethodResultBase value)
		{
			// Streamed items count only under one parameter name, matched case-insensitively, and
			// each item value must be a CimInstance array.
			if (value is CimMethodStreamedResult cimMethodStreamedResult && string.Equals(cimMethodStreamedResult.ParameterName, pfcxw.agjxr(9501), StringComparison.OrdinalIgnoreCase))
			{
				instances.AddRange((CimInstance[])cimMethodStreamedResult.ItemValue);
			}
			if (value is CimMethodResult cimMethodResult && cimMethodResult.OutParameters != null)
			{
				CimInstance cimInstance = null;
				CimMethodParameter cimMethodParameter = null;
				cimMethodParameter = cimMethodResult.OutParameters[pfcxw.agjxr(9482)];
				if (cimMethodParameter != null)
				{
					cimInstance = (CimInstance)cimMethodParameter.Value;
				}
				// When both out parameters exist, this second one overrides the first.
				cimMethodParameter = cimMethodResult.OutParameters[pfcxw.agjxr(9723)];
				if (cimMethodParameter != null)
				{
					cimInstance = (CimInstance)cimMethodParameter.Value;
				}
				if (cimInstance != null)
				{
					CimProperty cimProperty = cimInstance.CimInstanceProperties[pfcxw.agjxr(9707)];
					if (cimProperty != null)
					{
						// The property value is cast straight to RequestStateEnum.
						requestState = (RequestStateEnum)cimProperty.Value;
					}
				}
			}
		}

		public void GetResult(out List<CimInstance> results, out RequestStateEnum state)
		{
			// Waits with no timeout. The live list is handed out, so callers see later additions,
			// and after Dispose the Wait throws ObjectDisposedException.
			completedEvent.Wait();
			results = instances;
			state = requestState;
		}

		public void Dispose()
		{
			// The flag makes repeated Dispose calls harmless.
			if (!disposed)
			{
				completedEvent.Dispose();
				disposed = true;
			}
		}
	}
	internal class LogonValidator
	{
		private const int LogonInteractive = 2;

		private const int LogonProviderDefault = 0;

		[DllImport("advapi32.dll", EntryPoint = "LogonUser", SetLastError = true)]
		private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

		[DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr handle);

		/// <summary>
		/// Succeeds only if LogonUser accepts an interactive logon, and the token is closed right
		/// away. Any exception, such as a missing DLL, yields false, and the Win32 last error is
		/// never read.
		/// </summary>
		public bool ValidateCredentials(string userName, string domain, string password)
		{
			try
			{
				IntPtr token = IntPtr.Zero;
				bool result = LogonUser(userName, domain, password, LogonInteractive, LogonProviderDefault, out token);
				if (result)
				{
					CloseHandle(token);
				}
				return result;
			}
			catch
			{
				return false;
			}
		}
	}
	internal static class UserNameParser
	{
		public static (string Username, string Domain, bool CoupledWithDomain) Parse(string userName)
		{
			if (userName == null)
			{
				// A null name throws instead of returning an empty tuple.
				throw new ArgumentNullException(pfcxw.agjxr(7676));
			}
			if (userName.Contains(pfcxw.agjxr(7602)))
			{
				// A name with this marker is kept whole, with a null domain and CoupledWithDomain
				// true.
				return (userName, null, true);
			}
			if (userName.Contains(pfcxw.agjxr(7600)))
			{
				// Splitting on backslash puts the domain in parts[0] and the user in parts[1]; for
				// a\b\c the c is dropped. With no backslash, parts[1] throws
				// IndexOutOfRangeException.
				string[] parts = userName.Split('\\');
				string domain = parts[0];
				return (parts[1], domain, false);
			}
			return (userName, null, false);
		}
	}
	/// <summary>
	/// Holds a named method's details: a flag set, parameter and local arrays, a stack size, an
	/// offset, instance and result slots, resolution state, a signature and a reflection
	/// MethodBase.
	/// </summary>
	internal sealed class MethodEntry : pfcxr
	{
		public pfcww Flags;

		public pfcxn[] Parameters;

		public pfcxp[] Locals;

		public int StackSize;

		public long Offset;

		public object Instance;

		public object Result;

		public string Name;

		public bool IsStatic;

		public bool IsResolved;

		public string Signature;

		internal pfcxa Handler;

		internal System.Reflection.MethodBase Method;

		public bool HasOption20
		{
			get
			{
				// The getter requires every bit of the member to be set, not just any one.
				return (Flags & pfcww.wgrht) == pfcww.wgrht;
			}
			set
			{
				if (value)
				{
					// Setting ORs the member in and clearing ANDs with its complement, so other
					// flags are untouched.
					Flags |= pfcww.wgrht;
				}
				else
				{
					Flags &= ~pfcww.wgrht;
				}
			}
		}

		public bool HasOption40
		{
			get
			{
				return (Flags & pfcww.wgrhu) == pfcww.wgrhu;
			}
			set
			{
				if (value)
				{
					Flags |= pfcww.wgrhu;
				}
				else
				{
					Flags &= ~pfcww.wgrhu;
				}
			}
		}

		public bool HasOption10
		{
			get
			{
				// Same get and set pattern as above, applied to a different Flags member.
				return (Flags & pfcww.wgrhs) == pfcww.wgrhs;
			}
			set
			{
				if (value)
				{
					Flags |= pfcww.wgrhs;
				}
				else
				{
					Flags &= ~pfcww.wgrhs;
				}
			}
		}

		public bool HasOption100
		{
			get
			{
				return (Flags & pfcww.wgrhw) == pfcww.wgrhw;
			}
			set
			{
				if (value)
				{
					Flags |= pfcww.wgrhw;
				}
				else
				{
					Flags &= ~pfcww.wgrhw;
				}
			}
		}

		public bool HasOption200
		{
			get
			{
				return (Flags & pfcww.wgrhx) == pfcww.wgrhx;
			}
			set
			{
				if (value)
				{
					Flags |= pfcww.wgrhx;
				}
				else
				{
					Flags &= ~pfcww.wgrhx;
				}
			}
		}

		public bool HasOption80
		{
			get
			{
				return (Flags & pfcww.wgrhv) == pfcww.wgrhv;
			}
			set
			{
				if (value)
				{
					Flags |= pfcww.wgrhv;
				}
				else
				{
					Flags &= ~pfcww.wgrhv;
				}
			}
		}

		public MethodEntry(string name)
			: base(name)
		{
			// The name goes to the base constructor, and StackSize starts at 8 until changed.
			StackSize = 8;
		}
	}
}
