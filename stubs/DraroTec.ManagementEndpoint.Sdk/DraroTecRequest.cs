/*
 * Stand-in for the endpoint agent's request type (module SDK). A request names its target host
 * and credentials and carries the command's arguments as name/value text. The several names the
 * module's files use for one value (TargetDevice, ComputerName, Hostname, Host; UserName,
 * Username) read and write the same field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CytaTro.Server.DraroTec;

public class DraroTecRequest
{
	public Dictionary<string, string> Arguments { get; } = new Dictionary<string, string>();

	public Dictionary<string, string> ArgumentList => Arguments;

	public Dictionary<string, object> DecryptedArguments { get; } = new Dictionary<string, object>();

	public string TargetDevice { get; set; } = "";

	public string ComputerName => TargetDevice;

	public string Host => TargetDevice;

	public string Hostname
	{
		get => TargetDevice;
		set => TargetDevice = value;
	}

	public string UserName { get; set; } = "";

	public string Username
	{
		get => UserName;
		set => UserName = value;
	}

	public string Password { get; set; } = "";

	public string Domain { get; set; } = "";

	public object GuestCredentials { get; set; }

	public string SSHUsername { get; set; } = "";

	public string SSHHostname { get; set; } = "";

	public string SSHPassword { get; set; } = "";

	public string ProxyAgentId { get; set; } = "";

	public int Offset { get; set; }

	public string SourceModule { get; set; } = "";

	public string TargetModule { get; set; } = "";

	public string Module { get; set; } = "";

	public string Message { get; set; } = "";

	public bool InformationalMessagesEnabled { get; set; }

	public bool WarningMessagesEnabled { get; set; }

	public bool ErrorMessagesEnabled { get; set; }

	/// <summary>
	/// An argument the request does not carry reads as empty text.
	/// </summary>
	public string this[string name] => Arguments.TryGetValue(name, out string value) ? value : "";

	public bool ContainsKey(string name)
	{
		return Arguments.ContainsKey(name);
	}
}

public static class DraroTecRequestExtensions
{
	/// <summary>
	/// The machine the request is addressed to.
	/// </summary>
	public static string GetHostMachineName(this DraroTecRequest request)
	{
		return request.TargetDevice;
	}
}

public static class StringExtensions
{
	public static bool IsNullOrEmpty(this string value)
	{
		return string.IsNullOrEmpty(value);
	}
}

public static class SharedUtils
{
	/// <summary>
	/// Reads an object from its XML serialization.
	/// </summary>
	public static T Deserialize<T>(string xml)
	{
		using StringReader reader = new StringReader(xml);
		return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
	}
}
