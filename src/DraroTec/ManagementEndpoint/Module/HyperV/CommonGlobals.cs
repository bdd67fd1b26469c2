/*
 * Holds five public static strings, each set once at class initialization by passing a hex number
 * to StringDecoder.Decode.
 */
using System.Text.Json;
using System.Collections.Concurrent;
using Microsoft.Win32;
using System.Management;
using System.IO.Compression;



namespace DraroTec.ManagementEndpoint.Module.HyperV {
	internal class CommonGlobals {
		/// <summary>
		/// These fields are not readonly, so any caller can replace a value after initialization.
		/// </summary>
		public static string GlobalName1 = StringDecoder.Decode(0x5824);
		public static string GlobalName2 = StringDecoder.Decode(0x586C);
		public static string GlobalName3 = StringDecoder.Decode(0x58B3);
		public static string GlobalName4 = StringDecoder.Decode(0x5882);
		public static string GlobalName5 = StringDecoder.Decode(0x58D2);
	}
}
