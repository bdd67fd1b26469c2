using rAdmin.EndpointModule.Interface;
using rCommon;

namespace rAdmin.EndpointModule.HyperV;

/// <summary>
/// Notification names are resolved once, during static initialization, from isfqd.wefhg; fields are
/// public and non-readonly.
/// </summary>
internal class HyperVEventNotification
{
    /// <summary>
    /// Each field takes its text from its own integer key.
    /// </summary>
    public static string NotificationName1 = isfqd.wefhg(6401);
    public static string NotificationName2 = isfqd.wefhg(6755);
    public static string NotificationName3 = isfqd.wefhg(7302);
    public static string NotificationName4 = isfqd.wefhg(7349);
    public static string NotificationName5 = isfqd.wefhg(7403);
}
