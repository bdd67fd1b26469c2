/// <summary>
/// Fills five public static text fields once, in the static constructor, from rnain.udpha results
/// for integer keys, before any field is first read.
/// </summary>
internal class EncodedStrings {
    public static string Text1;
    public static string Text2;
    public static string Text3;
    public static string Text4;
    public static string Text5;
    public EncodedStrings() {
    }
    static EncodedStrings() {
        Text1 = rnain.udpha(26869);
        // Each later key is a sum of two constants; here -17311 + 44546 = 27235 is passed to
        // rnain.udpha.
        int num = -17311;
        num += 44546;
        Text2 = rnain.udpha(num);
        num = -31242;
        num += 58892;
        Text3 = rnain.udpha(num);
        num = -20860;
        num += 48762;
        Text4 = rnain.udpha(num);
        num = -23173;
        num += 51027;
        Text5 = rnain.udpha(num);
    }
}
