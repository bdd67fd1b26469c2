/// <summary>
/// Checks a user name, domain and password by passing them, with fixed logon-type and provider
/// values, to dfpovv.dfpofk and returning its result, or false if that call throws.
/// </summary>
internal class LogonValidator
{
    private const int LogonInteractive = 2;
    private const int LogonProviderDefault = 0;

    [System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint = "LogonUser", SetLastError = true)]
    private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out nint token);

    public bool ValidateCredentials(string userName, string domain, string password)
    {
        nint token = default;
        try
        {
            return dfpovv.dfpofk(userName, domain, password, LogonInteractive, LogonProviderDefault, ref token);
        }
        catch
        {
            // Any exception is reported to the caller as failed validation instead of propagating.
            return false;
        }
    }
}
