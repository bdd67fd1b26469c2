/// <summary>
/// Holds five public static strings, each initialized by calling goiqb.wtrod with a different
/// integer argument.
/// </summary>
internal class ModuleStrings
{
	public static string Text1 = goiqb.wtrod(10351);

	public static string Text2 = goiqb.wtrod(11715);

	public static string Text3 = goiqb.wtrod(11562);

	public static string Text4 = goiqb.wtrod(11623);

	public static string Text5 = goiqb.wtrod(11401);
}
