/*
 * Splits the logon names that requests carry ("domain\user", or "user@domain" kept whole) for the
 * CIM and WMI connections, through NameHelper.
 */
using DraroTec.ManagementEndpoint.Module.Helper;

internal static class IPUtil
{
	public static string GetDomainNameFromUserName(string userName)
	{
		return NameHelper.LogonUser(userName).domain;
	}

	public static string GetPureUserNameFromUserName(string userName)
	{
		return NameHelper.LogonUser(userName).name;
	}

	/// <summary>
	/// The user and domain parts, and whether the name is a whole "user@domain" name, which the
	/// WMI scope then authenticates against the computer's own domain.
	/// </summary>
	public static (string userName, string domainName, bool useCredSSP) GetUserNameAndDomainNameWithUserName(string userName)
	{
		return NameHelper.LogonUser(userName);
	}
}
