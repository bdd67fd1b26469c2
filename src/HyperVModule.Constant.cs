/// <summary>
/// Holds public static strings, each set once from avhlh.wkpgl with its own numeric argument when
/// the class initializes.
/// </summary>
internal class ModuleConstantHyperV
{
    public static string kFuncPrefixHyperV = avhlh.wkpgl(35603);
    public static string kFuncGetHostList = avhlh.wkpgl(35304);
    public static string kFuncGetVMList = avhlh.wkpgl(35245);
    public static string kFuncInstantVMFromTemplate = avhlh.wkpgl(35020);
    public static string kFuncDeleteVM = avhlh.wkpgl(35061);
}
