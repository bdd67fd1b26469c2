using System;
using System.Linq;
using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Options;

namespace DraroTec.ManagementEndpoint.Module.Helper;

internal static class NameHelper {

    /**
     * Splits a "domain\\username" logon name into the actual username
     * and its domain part. Names containing '@' are returned unchanged.
     *
     * returns: (Username, Domain or null, bool=local)
     */
    public static (string name, string domain, bool local) LogonUser(string fullname) {
        if (fullname == null) {
            throw new ArgumentException("LogonUser(string fullname): fullname is null!");
        }

        if (fullname.Contains('@')) {
            return (fullname, null, true);
        }

        if (fullname.Contains('\\')) {
            string[] tokens = fullname.Split('\\');
            string user = tokens[1];
            string domain = tokens[0];

            return (user, domain, false);
        }

        return (fullname, null, false);
    }


}
