/*
 * Stand-in for Microsoft.Management.Infrastructure: the enumerations of the public API
 * (property flags, CIM types, and the answers/prompts used by operation callbacks).
 */
using System;

namespace Microsoft.Management.Infrastructure;

[Flags]
public enum CimFlags : long
{
	None = 0,
	Property = 0x4,
	Parameter = 0x8,
	Reference = 0x40,
	Key = 0x1000,
	In = 0x2000,
	Out = 0x4000,
	Required = 0x8000,
	ReadOnly = 0x200000,
	NullValue = 0x20000000,
}

public enum CimType
{
	Unknown,
	Boolean,
	UInt8,
	SInt8,
	UInt16,
	SInt16,
	UInt32,
	SInt32,
	UInt64,
	SInt64,
	Real32,
	Real64,
	Char16,
	DateTime,
	String,
	Reference,
	Instance,
	BooleanArray,
	UInt8Array,
	SInt8Array,
	UInt16Array,
	SInt16Array,
	UInt32Array,
	SInt32Array,
	UInt64Array,
	SInt64Array,
	Real32Array,
	Real64Array,
	Char16Array,
	DateTimeArray,
	StringArray,
	ReferenceArray,
	InstanceArray,
}

public enum CimResponseType
{
	None,
	Yes,
	No,
	YesToAll,
	NoToAll,
}

public enum CimPromptType
{
	None,
	Normal,
	Critical,
}
