/*
 * Splits a user string into a user name, a domain and a Microsoft-account flag. The two
 * StringTable markers are tested in order, so the first match wins.
 */
using RoyalCommon.Server.DraroTec;
using System;
using System.Drawing.Text;
using System.Linq;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    internal static class HyperVUserTool
    {
        public static (string Username, string Domain, bool IsMicrosoftAccount) ResolveUser(string input)
        {
            if (input == null)
                throw new ArgumentNullException(StringTable.Get(20669));

            if (input.Contains(StringTable.Get(20648)))
                return (input, null, true);

            if (input.Contains(StringTable.Get(20650)))
            {
                // Splitting on backslash turns CORP\alice into domain CORP and user alice; any
                // parts after the second are ignored.
                string[] parts = input.Split(new char[] { '\\' });
                string domain = parts[0];
                string username = parts[1];
                return (username, domain, false);
            }

            // fallback: treat the whole thing as a username in your own domain
            return (input, null, false);
        }
    }
}
