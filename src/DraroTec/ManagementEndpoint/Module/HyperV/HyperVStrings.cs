/*
 * Holds five shared static string fields, each null until assigned, visible to every caller.
 */
using System.Management;
using DraroTec.ManagementEndpoint;

namespace DraroTec.ManagementEndpoint.Module.HyperV;

internal class HyperVStrings
{
    public static string Value1;
    public static string Value2;
    public static string Value3;
    public static string Value4;
    public static string Value5;
}
