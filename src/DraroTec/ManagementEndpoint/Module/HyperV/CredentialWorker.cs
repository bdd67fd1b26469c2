/*
 * Splits a user name into a tuple of user, optional domain and flag, throwing
 * ArgumentNullException on null; the domain slot stays null unless the backslash branch runs.
 */
using System;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    internal static class CredentialWorker
    {
        public static ValueTuple<string, string?, bool> SplitUserName(string netbiosUser)
        {
            if (netbiosUser == null)
            {
                throw new ArgumentNullException("");
            }

            if (netbiosUser.Contains(""))
            {
                return new ValueTuple<string, string?, bool>(netbiosUser, null, true);
            }

            if (netbiosUser.Contains(""))
            {
                // Splits on backslash: the first segment becomes the domain and the second the
                // user, so "CORP\bob" yields ("bob", "CORP", false); any further segments are
                // dropped.
                var parts = netbiosUser.Split(new[] { '\\' });
                var domain = parts[0];
                return new ValueTuple<string, string?, bool>(parts[1], domain, false);
            }

            return new ValueTuple<string, string?, bool>(netbiosUser, null, false);
        }
    }
}
