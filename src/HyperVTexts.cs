/// <summary>
/// Holds five public static strings, each filled once from qgahy.ybsjc with its own integer
/// argument.
/// </summary>
internal class HyperVTexts {
    public HyperVTexts() {
    }
    /// <summary>
    /// These initializers run in textual order, the first time the class is used.
    /// </summary>
    public static string Text1 = qgahy.ybsjc(31826);
    public static string Text2 = qgahy.ybsjc(31764);
    public static string Text3 = qgahy.ybsjc(31983);
    public static string Text4 = qgahy.ybsjc(31934);
    public static string Text5 = qgahy.ybsjc(31886);
}
