using System;
using System.Text.RegularExpressions;
using Microsoft.Management.Infrastructure;

namespace DraroTec.ManagementEndpoint.Module.Helper;

/// <summary>
/// Turns the text of an object path, such as Msvm_ComputerSystem.CreationClassName="Msvm_ComputerSystem",Name="..."
/// (with or without a leading \\server\namespace: part), into a CimInstance that holds the path's keys.
/// </summary>
public static class CimConversion
{
    private static readonly Regex KeyPattern = new Regex("(\\w+)=(?:\"((?:[^\"\\\\]|\\\\.)*)\"|'((?:[^'\\\\]|\\\\.)*)'|([^,]*))");

    public static CimInstance ConvertStringToCimInstance(string objectPath)
    {
        string path = objectPath.Substring(objectPath.IndexOf(':') + 1);
        int dot = path.IndexOf('.');
        if (dot <= 0)
        {
            throw new ArgumentException("No class and keys in the object path: " + objectPath);
        }
        CimInstance cimInstance = new CimInstance(path.Substring(0, dot), null);
        foreach (Match key in KeyPattern.Matches(path.Substring(dot + 1)))
        {
            string value = key.Groups[2].Success ? key.Groups[2].Value : key.Groups[3].Success ? key.Groups[3].Value : key.Groups[4].Value;
            cimInstance.CimInstanceProperties.Add(CimProperty.Create(key.Groups[1].Value, Regex.Unescape(value), CimFlags.Key));
        }
        return cimInstance;
    }
}
