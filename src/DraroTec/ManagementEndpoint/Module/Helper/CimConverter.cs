/*
 * Converts System.Management property data into .NET types and values through one lookup table
 * from CIM types to .NET types. Cim2SystemValue asks Cim2SystemType for the target type, handles
 * DateTime and null values separately, and otherwise relies on Convert.ChangeType.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace DraroTec.ManagementEndpoint.Module.Helper;

public static class CimConverter
{
	private static readonly IDictionary<CimType, Type> _cimTypeMap;

	/// <summary>
	/// Because the platform check throws inside the static constructor, the first use of this class
	/// on another platform fails with a TypeInitializationException.
	/// </summary>
	static CimConverter()
	{
		if (!OperatingSystem.IsWindows())
		{
			throw new PlatformNotSupportedException();
		}
		// Both real types map to decimal, and Char16 maps to string. A CIM type missing from this
		// table makes Cim2SystemType throw a KeyNotFoundException.
		_cimTypeMap = new Dictionary<CimType, Type>
		{
			{
				CimType.Boolean,
				typeof(bool)
			},
			{
				CimType.String,
				typeof(string)
			},
			{
				CimType.DateTime,
				typeof(DateTime)
			},
			{
				CimType.Reference,
				typeof(object)
			},
			{
				CimType.Real64,
				typeof(decimal)
			},
			{
				CimType.Real32,
				typeof(decimal)
			},
			{
				CimType.Object,
				typeof(object)
			},
			{
				CimType.SInt16,
				typeof(short)
			},
			{
				CimType.SInt32,
				typeof(int)
			},
			{
				CimType.SInt64,
				typeof(long)
			},
			{
				CimType.SInt8,
				typeof(sbyte)
			},
			{
				CimType.Char16,
				typeof(string)
			},
			{
				CimType.UInt8,
				typeof(byte)
			},
			{
				CimType.UInt16,
				typeof(ushort)
			},
			{
				CimType.UInt32,
				typeof(uint)
			},
			{
				CimType.UInt64,
				typeof(ulong)
			}
		};
	}

	public static Type Cim2SystemType(this PropertyData cimProp)
	{
		if (!OperatingSystem.IsWindows())
		{
			throw new PlatformNotSupportedException();
		}
		Type type = _cimTypeMap[cimProp.Type];
		if (cimProp.IsArray)
		{
			// For example, a UInt16 array property yields ushort[].
			type = type.MakeArrayType();
		}
		return type;
	}

	public static object Cim2SystemValue(this PropertyData cimProp)
	{
		if (!OperatingSystem.IsWindows())
		{
			throw new PlatformNotSupportedException();
		}
		Type type = cimProp.Cim2SystemType();
		// DateTime is checked before null, so a missing date comes back as DateTime.MinValue.
		if (cimProp.Type == CimType.DateTime)
		{
			if (cimProp.Value != null)
			{
				return ParseCIM_DATETIME(cimProp.Value.ToString());
			}
			return DateTime.MinValue;
		}
		if (cimProp.Value == null)
		{
			if (cimProp.Type == CimType.UInt16 || cimProp.Type == CimType.UInt32 || cimProp.Type == CimType.UInt64 || cimProp.Type == CimType.SInt16 || cimProp.Type == CimType.SInt32 || cimProp.Type == CimType.SInt64)
			{
				// The zero returned here is a boxed int for every integer width listed.
				return 0;
			}
			if (cimProp.Type == CimType.String)
			{
				return string.Empty;
			}
			// For any other type, a null value gives the type's default: false for bool, zero for
			// the real types, and null (through Convert.ChangeType) for reference types.
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			return Convert.ChangeType(cimProp.Value, type);
		}
		return Convert.ChangeType(cimProp.Value, type);
	}

	public static DateTime ParseCIM_DATETIME(string cimDT)
	{
		// The text must contain a dot. Only its first 21 characters are parsed, so anything after
		// them is ignored, and a shorter string makes Substring throw.
		if (cimDT != null && cimDT.IndexOf('.') == -1)
		{
			throw new ArgumentException("" + cimDT);
		}
		string value = cimDT.Substring(0, 21);
		return DateTime.ParseExact(value, "yyyyMMddHHmmss.ffffff", null);
	}
}
