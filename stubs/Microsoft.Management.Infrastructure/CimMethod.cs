/*
 * Stand-in for Microsoft.Management.Infrastructure: method parameters and method results
 * exchanged with CimSession.InvokeMethod / InvokeMethodAsync.
 */
using System;

namespace Microsoft.Management.Infrastructure;

public class CimMethodParametersCollection : CimKeyedCollection<CimMethodParameter>
{
	public CimMethodParametersCollection()
		: base(parameter => parameter.Name)
	{
	}
}

public class CimMethodParameter
{
	private CimMethodParameter(string name, object value, CimType type, CimFlags flags)
	{
		Name = name ?? throw new ArgumentNullException(nameof(name));
		Value = value;
		CimType = type;
		Flags = flags;
	}

	public string Name { get; }

	public object Value { get; set; }

	public CimType CimType { get; }

	public CimFlags Flags { get; }

	public static CimMethodParameter Create(string name, object value, CimFlags flags)
	{
		return new CimMethodParameter(name, value, CimTypes.Of(value), flags);
	}

	public static CimMethodParameter Create(string name, object value, CimType type, CimFlags flags)
	{
		return new CimMethodParameter(name, value, type, flags);
	}
}

public abstract class CimMethodResultBase
{
}

public class CimMethodResult : CimMethodResultBase
{
	internal CimMethodResult(uint returnValue, params CimMethodParameter[] outParameters)
	{
		ReturnValue = new CimMethodReturnValue(returnValue, CimType.UInt32);
		OutParameters = new CimReadOnlyKeyedCollection<CimMethodParameter>(outParameters, parameter => parameter.Name);
	}

	public CimMethodReturnValue ReturnValue { get; }

	public CimReadOnlyKeyedCollection<CimMethodParameter> OutParameters { get; }
}

public class CimMethodReturnValue
{
	internal CimMethodReturnValue(object value, CimType type)
	{
		Value = value;
		CimType = type;
	}

	public object Value { get; }

	public CimType CimType { get; }
}

public class CimMethodStreamedResult : CimMethodResultBase
{
	internal CimMethodStreamedResult(string parameterName, object itemValue, CimType itemType)
	{
		ParameterName = parameterName;
		ItemValue = itemValue;
		ItemType = itemType;
	}

	public string ParameterName { get; }

	public object ItemValue { get; }

	public CimType ItemType { get; }
}
