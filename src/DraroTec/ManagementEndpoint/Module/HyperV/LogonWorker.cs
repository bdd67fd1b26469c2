using System;
using System.Runtime.InteropServices;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    class LogonWorker
    {
        const int ID = 2; // LOGON32_LOGON_INTERACTIVE
        const int ZERO = 0; // LOGON32_PROVIDER_DEFAULT

        [DllImport("advapi32.dll", EntryPoint = "LogonUser", SetLastError = true)]
        static extern bool LogonUser(string pszUserName, string pszDomain, string pszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        public bool ValidateCredentials(string userName, string domain, string password)
        {
            try
            {
                return LogonUser(userName, domain, password, ID, ZERO, out var handle);
            }
            catch
            {
                return false;
            }
        }

    }
}
