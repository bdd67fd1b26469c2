internal class HyperVStrings {
    public HyperVStrings() {}

    /// <summary>
    /// Each field is computed once, before any of these fields is first read.
    /// </summary>
    public static string Text1 = dpbsb.jxkwv(13685);
    public static string Text2 = dpbsb.jxkwv(13746);
    public static string Text3 = dpbsb.jxkwv(13823);
    public static string Text4 = dpbsb.jxkwv(13324);
    public static string Text5 = dpbsb.jxkwv(13404);
}
