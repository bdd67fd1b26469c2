/*
 * Covers two uses of a Windows logon. LogonAuthenticator checks a user name, domain and password
 * with an interactive logon and closes the token at once, so it only answers yes or no.
 * Impersonation logs on through IDisposableWin32 and runs a caller's action under the resulting
 * token with WindowsIdentity.RunImpersonated. Neither class keeps a token between calls.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Principal;
using CytaTro;
using Microsoft.Win32.SafeHandles;
using CytaTro.Server.DraroTec;

namespace DraroTec.ManagementEndpoint.Module.Helper
{
    internal class LogonAuthenticator
    {
        /// <summary>
        /// Win32 values for an interactive logon and the default logon provider, as passed to
        /// LogonUser.
        /// </summary>
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LogonUser(
            string userName,
            string domain,
            string password,
            int logonType,
            int logonProvider,
            out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Returns true only when LogonUser succeeds, and closes the token right away so no handle
        /// stays open. An exception thrown by the call itself also yields false, so callers cannot
        /// tell a rejected logon from a failed call.
        /// </summary>
        public bool Authenticate(string username, string domain, string password)
        {
            bool result;
            IntPtr tokenHandle = default; // Handle to the security token returned if logon is successful.
            try
            {
                result = LogonUser(
                    username,
                    domain,
                    password,
                    LOGON32_LOGON_INTERACTIVE,
                    LOGON32_PROVIDER_DEFAULT,
                    out tokenHandle);
                if (result)
                {
                    CloseHandle(tokenHandle);
                }
                return result;
            }
            catch
            {
                return false; //invalid ip or network down.
            }
        }
    }

    public class Impersonation
    {
        /// <summary>
        /// Both ipAddress and password must be non-blank or an ArgumentNullException is thrown;
        /// userName may be empty and is then passed as null. ipAddress goes in LogonUser's first
        /// argument and userName in the second. After a successful logon the action runs
        /// synchronously under the logged-on identity, and the original identity is restored when
        /// it returns or throws.
        /// </summary>
        public void ExecuteAs(Action action, string ipAddress, string userName, string password)
        {
            if (!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            if (String.IsNullOrWhiteSpace(ipAddress))
            {
                throw new ArgumentNullException(nameof(ipAddress), "Domain name is not specified");
            }
            if (String.IsNullOrWhiteSpace(password))
            {
                throw new ArgumentNullException(nameof(password), "Password is not specified");
            }

            SafeAccessTokenHandle safeAccessTokenHandle;
            bool returnValue = IDisposableWin32.LogonUser(
                                                        ipAddress,
                                                        string.IsNullOrEmpty(userName) ? null : userName,
                                                        password,
                                                        IDisposableWin32.LogonSessionType.LOGON32_LOGON_INTERACTIVE,
                                                        IDisposableWin32.LogonProvider.LOGON32_PROVIDER_DEFAULT,
                                                        out safeAccessTokenHandle);
            // A second attempt with "localhost" in the second argument is made only when no user
            // name was given; any other failure throws at once.
            if (!returnValue)
            {
                //try with compuer name.
                //I can not log on with a given local IP address, however, I can do so with a computer name.
                if (string.IsNullOrEmpty(userName))
                {
                    returnValue = IDisposableWin32.LogonUser(
                                                               ipAddress,
                                                               "localhost",
                                                               password,
                                                               IDisposableWin32.LogonSessionType.LOGON32_LOGON_INTERACTIVE,
                                                               IDisposableWin32.LogonProvider.LOGON32_PROVIDER_DEFAULT,
                                                               out safeAccessTokenHandle);
                    if (!returnValue)
                    {
                        // The parameterless Win32Exception picks up the last Win32 error code,
                        // which the logon call records through SetLastError.
                        throw new Win32Exception();
                    }
                }
                else
                {
                    throw new Win32Exception();
                }
            }


            // Impersonate the logged on user while running the action.
            WindowsIdentity.RunImpersonated(safeAccessTokenHandle, action);
        }
    }
}
