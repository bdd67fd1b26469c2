using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.Versioning;

namespace DraroTec.ManagementEndpoint.Module.Helper;

[SupportedOSPlatform("windows")]
public static class CimConverter
{
    //Map for CimType to .NET types
    private static readonly IDictionary<CimType, Type> systemTypeFromCimTypeMap;

    /// <summary>
    /// Static constructor for the CimConvertor class. This constructor 
    /// actually created the CIMType to .NET Type map.
    /// </summary>
    static CimConverter()
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException();
        }

        Dictionary<CimType, Type> typeMap = [];
        typeMap.Add(CimType.Boolean, typeof(bool));
        typeMap.Add(CimType.Char16, typeof(string));  // Cim Char16 maps to UInt16, but we want to return a string
        typeMap.Add(CimType.DateTime, typeof(DateTime));
        typeMap.Add(CimType.Object, typeof(object));
        typeMap.Add(CimType.Real32, typeof(decimal));
        typeMap.Add(CimType.Real64, typeof(decimal));
        typeMap.Add(CimType.Reference, typeof(object));
        typeMap.Add(CimType.SInt16, typeof(short));
        typeMap.Add(CimType.SInt32, typeof(int));
        typeMap.Add(CimType.SInt64, typeof(long));
        typeMap.Add(CimType.SInt8, typeof(sbyte));
        typeMap.Add(CimType.String, typeof(string));
        typeMap.Add(CimType.UInt8, typeof(byte));
        typeMap.Add(CimType.UInt16, typeof(ushort));
        typeMap.Add(CimType.UInt32, typeof(uint));
        typeMap.Add(CimType.UInt64, typeof(ulong));
        systemTypeFromCimTypeMap = typeMap;
    }

    /// <summary>
    /// Converts the CimType to .NET Type.
    /// </summary>
    /// <param name="propertyData">Object returned from WMI/CIM operation</param>
    public static Type Cim2SystemType(this PropertyData propertyData)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException();
        }

        Type type = systemTypeFromCimTypeMap[propertyData.Type];

        if (propertyData.IsArray)
        {
            type = type.MakeArrayType();
        }

        return type;
    }

    /// <summary>
    /// Converts the value of the CimType to .NET value.
    /// </summary>
    /// <param name="propertyData">Object returned from WMI/CIM operation</param>
    public static object Cim2SystemValue(this PropertyData propertyData)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException();
        }

        Type type = propertyData.Cim2SystemType();

        if (propertyData.Type == CimType.DateTime)
        {
            if (propertyData.Value != null)
            {
                return ParseCIM_DATETIME(propertyData.Value.ToString());
            }
            else
            {
                return DateTime.MinValue;
            }
        }

        if (propertyData.Value == null)
        {
            if (propertyData.Type == CimType.UInt16
                || propertyData.Type == CimType.UInt32
                || propertyData.Type == CimType.UInt64
                || propertyData.Type == CimType.SInt16
                || propertyData.Type == CimType.SInt32
                || propertyData.Type == CimType.SInt64)
            {
                return 0;
            }
            if (propertyData.Type == CimType.String)
            {
                return String.Empty;
            }
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return Convert.ChangeType(propertyData.Value, type);
        }
        else
        {
            return Convert.ChangeType(propertyData.Value, type);
        }
    }

    /// <summary>
    /// API which converts a cim datetime string to a .NET DateTime object 
    /// </summary>
    /// <param name="cimDateTime">Cim Date time string in the form yyyymmddHHMMSS.mmmmmmsUUU</param>
    /// <returns>Returns .NET DateTime object</returns>
    public static DateTime ParseCIM_DATETIME(string cimDateTime)
    {
        if (cimDateTime != null && cimDateTime.IndexOf('.') == -1)
        {
            throw new Exception("Invalid value =" + cimDateTime);
        }

        string dText = cimDateTime[..21];
        string uText = cimDateTime.Substring(21, 4);

        return DateTime.ParseExact(dText, "yyyyMMddHHmmss.ffffff", null);
    }
}
