using System.Reflection.Emit;
using CytaTro;
using CytaTro.Server.DraroTec;

using Microsoft.Management.Infrastructure;
using System.Management;
using System.Security.Principal;

using BidirectionalMap = System.Collections.Generic.Dictionary<string, string>;
using static ElriVio.HyperV.HyperVMethods.Functions;

namespace DraroTec.ManagementEndpoint.Module.HyperV;

/// <summary>
/// Holds the command names shared between this add-on and the management server; each value comes
/// from ryexa.wcreu, so a name only changes if its argument changes.
/// </summary>
internal class HyperVCommandNames {
    public HyperVCommandNames() {
    }

    /// <summary>
    /// These fields are static but not readonly, so any code can reassign a command name at
    /// runtime.
    /// </summary>
    public static string GetAllVMsCommandName = ryexa.wcreu(6588);
    public static string PowerOffVMCommandName = ryexa.wcreu(6626);
    public static string PowerOnVMCommandName = ryexa.wcreu(6617);
    public static string StartVDICommandName = ryexa.wcreu(6408);
    public static string GetKVPCommandName = ryexa.wcreu(6520);
}
