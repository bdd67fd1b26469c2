/// <summary>
/// Holds five static strings, each filled once by the static constructor from pfcxw.agjxr with its
/// own numeric argument.
/// </summary>
internal class ModuleStrings
{
	public static string Value1;

	public static string Value2;

	public static string Value3;

	public static string Value4;

	public static string Value5;

	static ModuleStrings()
	{
		Value1 = pfcxw.agjxr(15448);
		// The state machine's entry state comes from pfcxi.agjxf; case 0 leads through 2 and 1 to
		// 4, which returns.
		int state = pfcxi.agjxf(40);
		while (true)
		{
			switch (state)
			{
			case 0:
				Value3 = pfcxw.agjxr(15523);
				state = 2;
				break;
			case 1:
				Value5 = pfcxw.agjxr(15737);
				state = 4;
				break;
			case 2:
				Value4 = pfcxw.agjxr(15859);
				state = 1;
				break;
			case 3:
				Value2 = pfcxw.agjxr(15773);
				// The state after Value2 comes from pfcxi.agjxf(43), not a constant.
				state = pfcxi.agjxf(43);
				break;
			case 4:
				return;
			default:
				state = pfcxi.agjxf(40);
				break;
			}
		}
	}
}
