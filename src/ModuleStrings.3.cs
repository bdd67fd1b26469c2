/// <summary>
/// Holds five public static strings, each filled by StringStore.Get with a fixed integer key before
/// any of them is first read.
/// </summary>
internal class ModuleStrings {
    public ModuleStrings() {
    }
    public static string String1 = StringStore.Get(31418);
    public static string String2 = StringStore.Get(31182);
    public static string String3 = StringStore.Get(31123);
    public static string String4 = StringStore.Get(30785);
    public static string String5 = StringStore.Get(30737);
}
