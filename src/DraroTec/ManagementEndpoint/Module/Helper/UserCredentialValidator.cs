/*
 * Checks a user name, domain and password by asking Windows LogonUser for a network logon token,
 * which is closed at once on success.
 */
using System;
using System.Runtime.InteropServices;

namespace DraroTec.ManagementEndpoint.Module.Helper;

internal class UserCredentialValidator {
    [DllImport("advapi32.dll", SetLastError=true)]
    private static extern bool LogonUser(string principal, string authority, string password,
        int logonType, int logonProvider, out IntPtr token);

    [DllImport("kernel32.dll", SetLastError=true)]
    private static extern bool CloseHandle(IntPtr handle);

    /// <summary>
    /// Logon type 3 is a network logon; provider 0 is the default provider.
    /// </summary>
    private const int Logon32LogonNetwork = 3;
    private const int Logon32ProviderDefault = 0;

    public bool IsSuccessful(string userName, string Domain, string pw) {
        try
        {
            bool result = LogonUser(userName, Domain, pw, Logon32LogonNetwork, Logon32ProviderDefault, out IntPtr token);
            if (result)
            {
                // A handle exists only on success, so it is closed only then.
                CloseHandle(token);
            }
            return result;
        }
        catch
        {
            // Any exception, such as a missing native library, is reported as a failed check.
            return false;
        }
    }
}
