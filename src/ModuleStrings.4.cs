/// <summary>
/// All five fields are decoded together by the type initializer; none is readonly.
/// </summary>
internal class ModuleStrings
{
    public static string FirstValue = StringDecoder.Decode(10143);
    public static string SecondValue = StringDecoder.Decode(9260);
    public static string ThirdValue = StringDecoder.Decode(9554);
    public static string FourthValue = StringDecoder.Decode(8787);
    public static string FifthValue = StringDecoder.Decode(9081);
}
