/// <summary>
/// Holds five public static strings, each set from bqirj.rttil with a numeric argument, for
/// shutdown and command handling.
/// </summary>
internal class HyperVCommandKeys
{
    public HyperVCommandKeys()
    {
    }

    /// <summary>
    /// Static initializers run once, in declaration order, before the class is first used.
    /// </summary>
    public static string StartShutdown = bqirj.rttil(12949);
    public static string Shutdown = bqirj.rttil(12418);
    public static string SoftTimeout = bqirj.rttil(12304);
    public static string Command = bqirj.rttil(12387);
    public static string ExecuteCommandResult = bqirj.rttil(14247);

}
