/*
 * Holds five shared strings, each looked up once through ProtectedStrings.Get by a numeric key
 * when the class first initializes.
 */
namespace DraroTec.ManagementEndpoint.Module.HyperV.Hvts;

internal class HvtsConstants
{
    public static string Value1 = ProtectedStrings.Get(14087);
    public static string Value2 = ProtectedStrings.Get(13354);
    public static string Value3 = ProtectedStrings.Get(13712);
    public static string Value4 = ProtectedStrings.Get(13743);
    public static string Value5 = ProtectedStrings.Get(13673);
}
