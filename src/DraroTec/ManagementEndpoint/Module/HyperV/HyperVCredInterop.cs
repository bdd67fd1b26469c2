/*
 * Checks whether a user name, domain or host and password can perform an interactive Windows logon
 * through LogonUser. Any token that is obtained is closed straight away.
 */
using System;
using System.Security.Principal;

using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    internal class HyperVCredInterop
    {
        /// <summary>
        /// Values passed to LogonUser as the logon type and provider.
        /// </summary>
        const int _LOGON32_LOGON_INTERACTIVE = 2;
        const int _LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", EntryPoint = "LogonUser", SetLastError = true)]
        private static extern bool LogonUser(string lpszUsername,
                       string lpszDomain,
                       string lpszPassword,
                       int dwLogonType,
                       int dwLogonProvider,
                       out nint phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(nint hObject);

        /// <summary>
        /// The host name is passed as LogonUser's domain argument. The method returns true only
        /// when LogonUser succeeds; a thrown exception gives false.
        /// </summary>
        public bool TestLogon(string HyperVServersUserName, string HyperVServersHostName, string HyperVServersPassword)
        {
            nint tokenHandle = default;
            try
            {
                return LogonUser(HyperVServersUserName, HyperVServersHostName, HyperVServersPassword,
                    _LOGON32_LOGON_INTERACTIVE, _LOGON32_PROVIDER_DEFAULT, out tokenHandle);
            }
            catch
            {
                return false;
            }
            finally
            {
                // A handle is returned only on success, so the zero check skips closing when the
                // logon failed.
                if (tokenHandle != 0)
                {
                    CloseHandle(tokenHandle);
                }
            }
        }
    }
}
