/*
 * Splits an identifier string into a software name, a UID and a flag saying whether it is a UUID.
 */
namespace Shared.Utilities
{
    internal static class SoftwareIdentification
    {
        public static (string SoftwareName, string UID, bool IsUUID) GetSoftwareIdentification(string value)
        {
            if (value == null)
            {
                // Null input throws instead of returning a tuple.
                throw dfpoya.dfpofk(jwewg.odepi(29384));
            }

            // A value that passes the first fixed test comes back whole as the name, with IsUUID
            // true. One that passes the second is split on a backslash, so A\B gives UID A and
            // name B. Any other value comes back as the name with no UID.
            if (dfpoxx.dfpofk(value, jwewg.odepi(29379)))
            {
                return (value, null, true);
            }
            else if (dfpoxx.dfpofk(value, jwewg.odepi(29437)))
            {
                string[] parts = dfpoxz.dfpofk(value, new char[]{'\\'});
                string uid = parts[0];
                return (SoftwareName: parts[1], UID: uid, IsUUID: false);
            }
            else
            {
                return (SoftwareName: value, UID: null, IsUUID: false);
            }
        }
    }
}
