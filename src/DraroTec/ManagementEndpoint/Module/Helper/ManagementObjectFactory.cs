/*
 * Builds System.Management scopes, searchers and objects for a request's target device, choosing
 * between explicit remote credentials and local impersonation. CreateScope picks the mode from a
 * server list carried in the request's decrypted arguments and rewrites TargetDevice to "." when
 * impersonating; CreateSearcher calls it before passing the scope to
 * ManagementObjectSearcherCache, so the cache key sees the rewritten device. Three appSettings
 * flags tune the remote connection options.
 */
using CytaTro.Server.DraroTec;
using DraroTec.Modules.Helper.CIM;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Management;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;

namespace DraroTec.ManagementEndpoint.Module.Helper;

[SupportedOSPlatform("windows")]
public class ManagementObjectFactory
{
    /// <summary>
    /// Each of these three key names equals the appSettings key it reads; IsSettingEnabled treats
    /// them as on unless set to false.
    /// </summary>
    private static string HELPER_REMOTE_MANAGEMENTOBJECT_ENABLE_SEAL_SECRET = "HELPER_REMOTE_MANAGEMENTOBJECT_ENABLE_SEAL_SECRET";

    private static string HELPER_REMOTE_MANAGEMENTOBJECT_ENABLE_SPOOF_SECRET = "HELPER_REMOTE_MANAGEMENTOBJECT_ENABLE_SPOOF_SECRET";

    private static string HELPER_REMOTE_MANAGEMENTOBJECT_ENABLE_SERIAL_OPERATION = "HELPER_REMOTE_MANAGEMENTOBJECT_ENABLE_SERIAL_OPERATION";

    /// <summary>
    /// ExecutionAndPublication runs GetComputerDomainName once across all threads and reuses its
    /// result, including a null result.
    /// </summary>
    private static readonly Lazy<string> lazyComputerDomainName = new Lazy<string>(GetComputerDomainName, LazyThreadSafetyMode.ExecutionAndPublication);

    public static ManagementObjectSearcher CreateSearcher(DraroTecRequest request, string wqlString, string managementNamespace)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException();
        }

        var scope = CreateScope(request, managementNamespace);
        var query = new ObjectQuery(wqlString);

        return ManagementObjectSearcherCache.GetSearcher(request, managementNamespace, scope, query);

    }

    public static ManagementObject CreateObject(DraroTecRequest request, string pathToObject, string managementNamespace)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException();
        }

        var scope = CreateScope(request, managementNamespace);
        // Connecting eagerly makes connection errors surface here rather than at first use of the
        // returned object.
        scope.Connect();
        return new ManagementObject(scope, new ManagementPath(pathToObject), new ObjectGetOptions());
    }

    public static ManagementScope CreateScope(DraroTecRequest request, string managementNamespace)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException();
        }

        bool doImpersonation = false;
        string remoteAccessLimitation = "";
        IEnumerable<string> serverNames = new List<string>();
        if (request.DecryptedArguments.ContainsKey(ResponseBuilder.REMOTE_ACCESS_LIMITATION))
        {
            remoteAccessLimitation = (string)request.DecryptedArguments[ResponseBuilder.REMOTE_ACCESS_LIMITATION] ?? "";
        }
        if (!remoteAccessLimitation.IsNullOrEmpty())
        {
            // Anything before the first '<' is dropped before deserializing; a '<' at index 0, or
            // none at all, leaves the text unchanged.
            var i = remoteAccessLimitation.IndexOf('<');
            if (i > 0)
            {
                remoteAccessLimitation = remoteAccessLimitation.Substring(i, remoteAccessLimitation.Length - i);
            }
            serverNames = SharedUtils.Deserialize<List<string>>(remoteAccessLimitation);
        }
        // Impersonation applies only when the target appears exactly in that list; an absent or
        // empty argument gives an empty list and so no impersonation.
        doImpersonation = serverNames.Contains(request.TargetDevice);
        // The request is changed in place, so later readers of TargetDevice, including the
        // searcher cache key, see "." for the local machine.
        request.TargetDevice = doImpersonation ? "." : request.TargetDevice;

        // managementNamespace is a format string whose {0} receives the possibly rewritten device.
        var namespacePath = string.Format(managementNamespace, request.TargetDevice);

        var (userName, domainName, useCredSSP) = global::IPUtil.GetUserNameAndDomainNameWithUserName(request.UserName);

        // Local logon happens only for impersonated requests that carry GuestCredentials; a failed
        // logon throws before any scope is built.
        if (request.GuestCredentials != null && doImpersonation)
        {
            var authenticator = new LogonAuthenticator();
            var successImpersonation = authenticator.Authenticate(userName, domainName, request.Password);
            if (!successImpersonation)
            {
                throw new Exception("Failde to impersonate as the username:" + request.UserName + " and ip address.");
            }
        }

        ManagementScope scope = new ManagementScope(namespacePath);
        // Explicit credentials and options apply only to non-impersonated requests with non-empty
        // user name and password; every other case returns a scope with default options.
        if (request.UserName != string.Empty && request.Password != string.Empty && !doImpersonation)
        {
            scope.Options.Username = userName;
            scope.Options.Password = request.Password;
            scope.Options.Timeout = new TimeSpan(0, 0, 20);
            scope.Options.EnablePrivileges = IsSettingEnabled(HELPER_REMOTE_MANAGEMENTOBJECT_ENABLE_SERIAL_OPERATION);
            if (IsSettingEnabled(HELPER_REMOTE_MANAGEMENTOBJECT_ENABLE_SEAL_SECRET))
            {
                scope.Options.Authentication = AuthenticationLevel.PacketPrivacy;
            }
            if (IsSettingEnabled(HELPER_REMOTE_MANAGEMENTOBJECT_ENABLE_SPOOF_SECRET))
            {
                scope.Options.Impersonation = ImpersonationLevel.Impersonate;
            }
            if (useCredSSP)
            {
                // With CredSSP the authority uses the computer's own domain; if that lookup gave
                // null the authority is just "ntlmdomain:".
                scope.Options.Authority = "ntlmdomain:" + lazyComputerDomainName.Value;
            }
            else if (!domainName.IsNullOrEmpty())
            {
                scope.Options.Authority = "ntlmdomain:" + domainName;
            }
        }

        return scope;
    }

    private static string GetComputerDomainName()
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException();
        }

        try
        {
            // Any failure, such as a computer outside a domain, yields null instead of an
            // exception.
            return Domain.GetComputerDomain().Name;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A missing or unparsable value counts as enabled; only a parsable false turns the setting
    /// off.
    /// </summary>
    private static bool IsSettingEnabled(string key)
    {
        if (bool.TryParse(ConfigurationManager.AppSettings[key], out bool result))
        {
            return result;
        }
        return true;
    }
}
