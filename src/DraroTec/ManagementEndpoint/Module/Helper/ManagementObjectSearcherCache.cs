/*
 * Keeps ManagementObjectSearcher instances keyed by target namespace, credentials and query text
 * so that identical requests reuse one searcher. All reads and writes of the dictionary happen
 * under one lock. A one-shot timer fires about a minute after start, drops entries unused for over
 * a minute and re-arms itself at the end of each sweep, so sweeps never overlap.
 */
using CytaTro.Server.DraroTec;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace DraroTec.ManagementEndpoint.Module.Helper;

[SupportedOSPlatform("windows")]
public static class ManagementObjectSearcherCache
{
    #region Fields

    /// <summary>
    /// When false, every call builds a new searcher and nothing is stored.
    /// </summary>
    private static bool enableCache = true;
    private static int cacheClearingIntervalMilliseconds = 60000;
    /// <summary>
    /// A period of -1 makes the timer fire once; TimerProc re-arms it after each sweep.
    /// </summary>
    private static System.Threading.Timer timer = new(TimerProc, null, cacheClearingIntervalMilliseconds, -1);
    private static object cacheAccessLock = new object();
    private static Dictionary<string, ManagementObjectSearcherCacheItem> cache = new();

    #endregion Fields

    #region Public Methods

    public static ManagementObjectSearcher GetSearcher(DraroTecRequest request, string managementNamespace, ManagementScope scope, ObjectQuery query)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException();
        }

        // The key is built before taking the lock since building it touches no shared state.
        string key = formCacheKey(request, managementNamespace, query);

        lock (cacheAccessLock)
        {
            if (enableCache && cache.ContainsKey(key))
            {
                ManagementObjectSearcherCacheItem item = cache[key];
                // Refreshing LastUsed keeps searchers that are in use from being swept.
                item.LastUsed = DateTime.UtcNow;
                return cache[key].Searcher;
            }

            var searcher = new ManagementObjectSearcher(scope, query);
            ManagementObjectSearcherCacheItem cacheItem = new()
            {
                Searcher = searcher,
                LastUsed = DateTime.UtcNow
            };

            if (enableCache)
            {
                cache[key] = cacheItem;
            }
            return searcher;
        }

    }

    #endregion Public Methods

    #region Private Methods

    private static void TimerProc(object state)
    {
        // Entries idle for more than one minute, measured from LastUsed in UTC, are removed.
        TimeSpan ageLimit = new TimeSpan(0, 1, 0);
        lock (cacheAccessLock)
        {
            // Keys are collected first because removing from a Dictionary while enumerating its
            // keys throws.
            List<string> keysToRemove = new();
            foreach (string keyToUpdate in cache.Keys)
            {
                ManagementObjectSearcherCacheItem item = cache[keyToUpdate];
                if ((DateTime.UtcNow - item.LastUsed) > ageLimit)
                {
                    keysToRemove.Add(keyToUpdate);
                }
            }

            foreach (string keyToDelete in keysToRemove)
            {
                cache.Remove(keyToDelete);
            }
            timer.Change(cacheClearingIntervalMilliseconds, -1);
        }
    }

    /// <summary>
    /// Example: namespace "\\{0}\root\x", device "srv1", no credentials and query "SELECT * FROM C"
    /// give "__\\srv1\root\x__SELECT * FROM C"; with credentials, the plain user name, a hex
    /// SHA-256 digest of the password and a Domain= part are inserted before the query.
    /// </summary>
    private static string formCacheKey(DraroTecRequest request, string managementNamespace, ObjectQuery query)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException();
        }

        string keyDelimiter = "__";
        string resultKey = "";
        resultKey = resultKey + keyDelimiter + string.Format(managementNamespace, request.TargetDevice);

        if (request.UserName != string.Empty && request.Password != string.Empty)
        {
            string qualifiedUserName = request.UserName;
            if (string.IsNullOrEmpty(global::IPUtil.GetDomainNameFromUserName(qualifiedUserName)))
            {
                // Same Domain\ prefixing as CimManager.CreateCimSession, so both split user names
                // alike.
                qualifiedUserName = @"Domain\" + qualifiedUserName;
            }

            string username = global::IPUtil.GetPureUserNameFromUserName(qualifiedUserName);

            resultKey = resultKey + keyDelimiter + username;

            // Hashing keeps the password text out of the key while different passwords still give
            // separate entries.
            resultKey = resultKey + keyDelimiter + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(request.Password ?? string.Empty)));

            if (!string.IsNullOrEmpty(global::IPUtil.GetDomainNameFromUserName(qualifiedUserName)))
            {
                resultKey = resultKey + keyDelimiter + string.Format("Domain={0}", global::IPUtil.GetDomainNameFromUserName(qualifiedUserName));
            }
        }

        resultKey = resultKey + keyDelimiter + query.QueryString;

        return resultKey;
    }

    #endregion Private Methods
}

public class ManagementObjectSearcherCacheItem
{
    #region Properties

    public ManagementObjectSearcher Searcher { get; set; }

    public DateTime LastUsed { get; set; }

    #endregion Properties
}
