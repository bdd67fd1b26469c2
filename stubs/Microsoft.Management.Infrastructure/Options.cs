/*
 * Stand-in for Microsoft.Management.Infrastructure.Options: session and operation options.
 * The in-process Hyper-V host accepts every caller; credentials are taken only so callers can pass them.
 */
using System.Security;

namespace Microsoft.Management.Infrastructure.Options;

public abstract class CimSessionOptions
{
}

public class WSManSessionOptions : CimSessionOptions
{
	// The stand-in host accepts every caller, so the credentials are not kept.
	public void AddDestinationCredentials(CimCredential credential)
	{
	}
}

public class CimCredential
{
	public CimCredential(PasswordAuthenticationMechanism mechanism, string domain, string userName, SecureString password)
	{
	}
}

public enum PasswordAuthenticationMechanism
{
	Default,
	Digest,
	Negotiate,
	Basic,
	Kerberos,
	NtlmDomain,
	CredSsp,
}

public class CimOperationOptions
{
	public bool EnableMethodResultStreaming { get; set; }

	public WriteMessageCallback WriteMessage { get; set; }

	public WriteProgressCallback WriteProgress { get; set; }

	public WriteErrorCallback WriteError { get; set; }

	public PromptUserCallback PromptUser { get; set; }
}

public delegate void WriteMessageCallback(uint channel, string message);

public delegate void WriteProgressCallback(string activity, string currentOperation, string statusDescription, uint percentageCompleted, uint secondsRemaining);

public delegate CimResponseType WriteErrorCallback(CimInstance instance);

public delegate CimResponseType PromptUserCallback(string message, CimPromptType promptType);
