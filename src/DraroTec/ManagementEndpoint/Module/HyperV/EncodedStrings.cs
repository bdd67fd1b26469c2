/*
 * Fills five static text fields once, passing a number to opnfr.kyeia for each.
 */
using DraroTec.ManagementEndpoint.Module.CommonResources;
using DraroTec.ManagementEndpoint.Modules;
using DraroTec.ManagementEndpoint.Modules.Base;
using System.Management;

namespace DraroTec.ManagementEndpoint.Module.HyperV;

internal class EncodedStrings
{
    public static string String1;

    public static string String2;

    public static string String3;

    public static string String4;

    public static string String5;

    /// <summary>
    /// Runs before the class is first used, so all five fields are set before any read.
    /// </summary>
    static EncodedStrings()
    {
        String1 = opnfr.kyeia(28858);
        // num is reused for each field; here -30921 + 60363 gives 29442.
        int num = -30921;
        num += 60363;
        String2 = opnfr.kyeia(num);
        num = 71998;
        num -= 42356;
        String3 = opnfr.kyeia(num);
        num = 70593;
        num -= 41012;
        String4 = opnfr.kyeia(num);
        // -18630 + 48419 gives 29789.
        num = -18630;
        num += 48419;
        String5 = opnfr.kyeia(num);
    }
}
