/// <summary>
/// Holds five static strings, each produced by StringDecoder.Decode from its integer key when the
/// type is initialized.
/// </summary>
internal class EncodedTextTable
{
    public EncodedTextTable()
    {
    }

    public static string Text8970 = StringDecoder.Decode(8970);
    public static string Text8651 = StringDecoder.Decode(8651);
    public static string Text9977 = StringDecoder.Decode(9977);
    public static string Text9907 = StringDecoder.Decode(9907);
    public static string Text9720 = StringDecoder.Decode(9720);
}
