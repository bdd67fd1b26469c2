/// <summary>
/// Holds five public static strings, each set during type initialization by passing an integer to
/// optyt.ltjun.
/// </summary>
internal class ModuleStrings {
    public ModuleStrings() {
    }
    /// <summary>
    /// These fields are not readonly, so code in the assembly can overwrite them after
    /// initialization.
    /// </summary>
    public static string Value1 = optyt.ltjun(30866);
    public static string Value2 = optyt.ltjun(30932);
    public static string Value3 = optyt.ltjun(30767);
    public static string Value4 = optyt.ltjun(30846);
    public static string Value5 = optyt.ltjun(30798);
}
