internal class StringTable
{
    public StringTable() { }

    /// <summary>
    /// Decoded once, in field order, before first use; a failed decode makes every field unusable.
    /// </summary>
    public static string Text1 = StringDecoder.Decode(30384);
    public static string Text2 = StringDecoder.Decode(30322);
    public static string Text3 = StringDecoder.Decode(30217);
    public static string Text4 = StringDecoder.Decode(30680);
    public static string Text5 = StringDecoder.Decode(30696);
}
