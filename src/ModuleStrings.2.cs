/// <summary>
/// Holds five public static strings, each set from krivw.vtkie with its own integer argument when
/// the class is first initialized.
/// </summary>
internal class ModuleStrings {
    public ModuleStrings() {
    }
    public static string String1 = krivw.vtkie(20209);
    public static string String2 = krivw.vtkie(19752);
    public static string String3 = krivw.vtkie(19524);
    public static string String4 = krivw.vtkie(19479);
    public static string String5 = krivw.vtkie(19392);
}
