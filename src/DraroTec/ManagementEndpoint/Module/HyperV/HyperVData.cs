/*
 * Carries one request's Hyper-V state between a command and the backend: the namespace version to
 * query, the connection details the command copies from the request, and the instance entries the
 * backend appends. The names the commands use for one value (Host and SetHyperVHostName, User and
 * SetUserName, DomainPath and SetDomainName, TemporaryDiscovery, IncludePerfInfo and
 * SetRetryCount) share one property.
 */
using System.Collections.Generic;
using DraroTec.ManagementEndpoint.Module.Helper;

namespace DraroTec.ManagementEndpoint.Module.HyperV;

public class HyperVData
{
	public enum NamespaceVersions
	{
		Unknown,
		V1,
		V2
	}

	public NamespaceVersions NamespaceVersion { get; set; }

	public List<HyperVInstanceEntry> InstanceEntries { get; } = new List<HyperVInstanceEntry>();

	public string Token { get; set; }

	public int Pages { get; set; }

	public int Page { get; set; }

	public string Host { get; set; }

	public string User { get; set; }

	public string Pass { get; set; }

	public string DomainPath { get; set; }

	public string SSHHostName { get; set; }

	public bool TemporaryDiscovery { get; set; }

	public bool IncludePerfInfo
	{
		get => TemporaryDiscovery;
		set => TemporaryDiscovery = value;
	}

	public void SetHyperVHostName(string hostName)
	{
		Host = hostName;
	}

	public void SetUserName(string userName)
	{
		User = userName;
	}

	public void SetDomainName(string domainName)
	{
		DomainPath = domainName;
	}

	public void SetSSHHostName(string hostName)
	{
		SSHHostName = hostName;
	}

	public void SetRetryCount(bool retry)
	{
		TemporaryDiscovery = retry;
	}

	/// <summary>
	/// The user part of a "domain\user" logon name.
	/// </summary>
	public static string GetUserName(string logonName)
	{
		return NameHelper.LogonUser(logonName).name;
	}

	/// <summary>
	/// The domain part of a "domain\user" logon name, or null when it has none.
	/// </summary>
	public static string GetDomainName(string logonName)
	{
		return NameHelper.LogonUser(logonName).domain;
	}
}
