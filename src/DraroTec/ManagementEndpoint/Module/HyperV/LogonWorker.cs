/*
 * Checks a user name, domain and password by attempting a Windows interactive logon through
 * LogonUser and closing the resulting token right away.
 */
using System;
using System.Runtime.InteropServices;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    class LogonWorker
    {
        const int LOGON32_LOGON_INTERACTIVE = 2;
        const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", EntryPoint = "LogonUser", SetLastError = true)]
        static extern bool LogonUser(string pszUserName, string pszDomain, string pszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);

        public bool ValidateCredentials(string userName, string domain, string password)
        {
            try
            {
                // Uses the interactive logon type with the default provider. The token is needed
                // only to prove that the logon succeeded.
                bool result = LogonUser(userName, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out var handle);
                if (result)
                {
                    CloseHandle(handle);
                }
                return result;
            }
            catch
            {
                // Any exception from the native call is reported as invalid credentials rather
                // than passed up.
                return false;
            }
        }

    }
}
