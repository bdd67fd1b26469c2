/*
 * Provides static callbacks for CIM operation options that print progress reports and confirmation
 * prompts to the console; the private constructor prevents instances. Both confirmation callbacks
 * answer Yes every time, so any operation that asks for confirmation proceeds without waiting for
 * a person.
 */
using System;
using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Options;

internal partial class HyperV_Helper
{
	private HyperV_Helper()
	{
	}

	public static void DisplayJobProgress(uint percent, string description)
	{
		Console.WriteLine("DisplayProgress");
		Console.WriteLine("", percent, description);
	}

	public static void DisplayWriteProgress(string progressSource, string status, string currentOperation, uint percentComplete, uint secondsRemaining)
	{
		Console.WriteLine("WriteProgress");
		Console.WriteLine("", new object[] { status, currentOperation, percentComplete, secondsRemaining });
	}

	public static CimResponseType CimConfirmMethodInvocation(CimInstance sender)
	{
		Console.WriteLine("ConfirmMethodInvocation");
		Console.WriteLine("");
		return CimResponseType.Yes;
	}

	public static CimResponseType CimConfirmProcessing(string sender, CimPromptType prompt)
	{
		Console.WriteLine("ConfirmProcessing");
		Console.WriteLine("", sender);
		return CimResponseType.Yes;
	}
}
