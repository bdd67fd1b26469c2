/*
 * Stand-in for Microsoft.Management.Infrastructure: the exception thrown by CIM operations and
 * the MI_Result codes it carries.
 */
using System;

namespace Microsoft.Management.Infrastructure;

public enum NativeErrorCode
{
	Ok = 0,
	Failed = 1,
	AccessDenied = 2,
	InvalidNamespace = 3,
	InvalidParameter = 4,
	InvalidClass = 5,
	NotFound = 6,
	NotSupported = 7,
	ClassHasChildren = 8,
	ClassHasInstances = 9,
	InvalidSuperClass = 10,
	AlreadyExists = 11,
	NoSuchProperty = 12,
	TypeMismatch = 13,
	QueryLanguageNotSupported = 14,
	InvalidQuery = 15,
	MethodNotAvailable = 16,
	MethodNotFound = 17,
	NamespaceNotEmpty = 20,
	InvalidEnumerationContext = 21,
	InvalidOperationTimeout = 22,
	PullHasBeenAbandoned = 23,
	PullCannotBeAbandoned = 24,
	FilteredEnumerationNotSupported = 25,
	ContinuationOnErrorNotSupported = 26,
	ServerLimitsExceeded = 27,
	ServerIsShuttingDown = 28,
}

public class CimException : Exception
{
	internal CimException(NativeErrorCode code, string message)
		: base(message)
	{
		NativeErrorCode = code;
		StatusCode = (uint)code;
		MessageId = "MI RESULT " + (int)code;
		ErrorData = new CimInstance("CIM_Error", "root/cimv2");
		ErrorData.CimInstanceProperties.Add(CimProperty.Create("CIMStatusCode", StatusCode, CimType.UInt32, CimFlags.None));
		ErrorData.CimInstanceProperties.Add(CimProperty.Create("Message", message, CimType.String, CimFlags.None));
		ErrorData.CimInstanceProperties.Add(CimProperty.Create("MessageID", MessageId, CimType.String, CimFlags.None));
	}

	public NativeErrorCode NativeErrorCode { get; }

	public uint StatusCode { get; }

	public string MessageId { get; }

	public CimInstance ErrorData { get; }
}
