/*
 * Captures the screen of one Hyper-V virtual machine and returns it as a Base64 PNG string.
 * GetVMScreenshot picks either the WMI path through System.Management or the CIM path through a
 * CimSession. Both paths find the management service and look up the machine by its UUID. Both
 * take the first associated object as the target and invoke a service method with the wanted
 * height, width and target. The raw pixel bytes then go to GetBase64FromImageData, and the
 * namespace used depends on HyperVHelper.GetHyperVNamespaceVersion.
 */
using Microsoft.Management.Infrastructure;
using RoyalCommon.Server.DraroTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace DraroTec.ManagementEndpoint.Module.HyperV;

[SupportedOSPlatform("Windows")]
internal class HyperV_VMScreenshot
{
    private static readonly string HyperVNamespaceV1 = StringTable.Get(30036);
    private static readonly string HyperVNamespaceV2 = StringTable.Get(31571);

    public static string GetVMScreenshot(HyperVData HyperVData, DraroTecRequest SReq, string VMUUID, string ScreenshotMethod, int PreferedDisplayHeight, int PreferedDisplayWidth)
    {
        // The WMI path is used only when the method string matches and the process runs on
        // Windows; every other value goes to CIM.
        if (ScreenshotMethod == StringTable.Get(29347) && OperatingSystem.IsWindows())
        {
            return GetVMScreenshotWmi(HyperVData, SReq, VMUUID, PreferedDisplayHeight, PreferedDisplayWidth);
        }
        else
        {
            return GetVMScreenshotCim(HyperVData, SReq, VMUUID, PreferedDisplayHeight, PreferedDisplayWidth);
        }
    }

    public static string GetVMScreenshotCim(HyperVData HyperVData, DraroTecRequest SReq, string VMUUID, int PreferedDisplayHeight, int PreferedDisplayWidth)
    {
        // The version-specific root is joined with the namespace string built from the request.
        string HyperVNamespace = string.Concat(
            HyperVHelper.GetHyperVNamespaceVersion(HyperVData) == HyperVData.NamespaceVersions.V2 ? HyperVNamespaceV2 : HyperVNamespaceV1,
            HyperVHelper.GetCIMNamespaceString(SReq));
        CimSession MSSession = HyperVHelper.GetCimSession(SReq);

        try
        {
            IEnumerable<CimInstance> services = HyperVHelper.QueryInstances(MSSession, HyperVNamespace, StringTable.Get(29420));
            CimInstance service = null;
            // The loop keeps the last instance returned, so with several services the final one is
            // used, and with none, service stays null.
            foreach (CimInstance instance in services)
            {
                service = instance;
            }

            // The UUID is escaped before it goes inside the WQL query text, and the last matching
            // machine is kept.
            IEnumerable<CimInstance> virtualMachines = HyperVHelper.QueryInstances(MSSession, HyperVNamespace,
                string.Concat(StringTable.Get(29242), EscapeWqlString(VMUUID), StringTable.Get(29631)));
            CimInstance virtualMachine = null;
            foreach (CimInstance instance in virtualMachines)
            {
                virtualMachine = instance;
            }

            IEnumerable<CimInstance> associated = MSSession.EnumerateAssociatedInstances(StringTable.Get(29599), virtualMachine,
                StringTable.Get(29688), StringTable.Get(29645), StringTable.Get(28935), StringTable.Get(29051));
            CimInstance target = null;
            // Only the first associated instance is taken as the target.
            foreach (CimInstance instance in associated)
            {
                target = instance;
                break;
            }

            CimMethodParametersCollection parameters = new CimMethodParametersCollection();
            // Height and width are cast to ushort, which wraps without error: 70000 becomes 4464.
            CimMethodParameter heightParameter = CimMethodParameter.Create(StringTable.Get(30397), (ushort)PreferedDisplayHeight, CimFlags.None);
            CimMethodParameter widthParameter = CimMethodParameter.Create(StringTable.Get(30359), (ushort)PreferedDisplayWidth, CimFlags.None);
            CimMethodParameter targetParameter = CimMethodParameter.Create(StringTable.Get(30363), target, Microsoft.Management.Infrastructure.CimType.Reference, CimFlags.None);
            parameters.Add(heightParameter);
            parameters.Add(widthParameter);
            parameters.Add(targetParameter);

            CimMethodResult result = MSSession.InvokeMethod(service, StringTable.Get(30350), parameters);
            // Any non-zero return value raises an exception carrying that code.
            uint returnValue = (uint)result.ReturnValue.Value;
            if (returnValue != 0u)
            {
                throw new Exception(StringTable.Get(30419) + returnValue);
            }

            byte[] imageData = (byte[])result.OutParameters[StringTable.Get(30639)].Value;
            string image = GetBase64FromImageData(imageData, PreferedDisplayWidth, PreferedDisplayHeight);
            if (service is not null)
            {
                service.Dispose();
            }
            if (virtualMachine is not null)
            {
                virtualMachine.Dispose();
            }
            return image;
        }
        finally
        {
            // The session is disposed whether the call succeeds or throws.
            if (MSSession is not null)
            {
                MSSession.Dispose();
            }
        }
    }

    public static string GetVMScreenshotWmi(HyperVData HyperVData, DraroTecRequest SReq, string VMUUID, int PreferedDisplayHeight, int PreferedDisplayWidth)
    {
        // Checked again at run time, so the WMI path stops here off Windows.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            throw new PlatformNotSupportedException();
        }

        ManagementScope scope = HyperVHelper.GetManagementScope(SReq,
            HyperVHelper.GetHyperVNamespaceVersion(HyperVData) == HyperVData.NamespaceVersions.V2 ? HyperVNamespaceV2 : HyperVNamespaceV1);
        ManagementObject managementService = HyperVHelper.GetServiceObject(scope, StringTable.Get(30567));
        ManagementObject virtualMachine = HyperVHelper.GetTargetComputer(VMUUID, scope);
        ManagementObjectCollection related = virtualMachine.GetRelated(StringTable.Get(29874), StringTable.Get(29840), null, null,
            StringTable.Get(29835), StringTable.Get(29951), false, null);

        ManagementObject target = null;
        foreach (ManagementObject obj in related)
        {
            target = obj;
            break;
        }

        ManagementBaseObject inParams = managementService.GetMethodParameters(StringTable.Get(29932));
        inParams[StringTable.Get(29901)] = PreferedDisplayHeight;
        inParams[StringTable.Get(29744)] = PreferedDisplayWidth;
        // The target goes in as its WMI object path string, whereas the CIM path passes a
        // reference.
        inParams[StringTable.Get(29732)] = target.Path.Path;
        ManagementBaseObject outParams = managementService.InvokeMethod(StringTable.Get(29932), inParams, null);

        byte[] imageData = null;
        // A return value of 4096 defers to HyperVHelper.JobCompleted, and the bytes are read only
        // when it reports true. A value of 0 reads them at once, and any other value throws with
        // the code appended.
        if ((uint)outParams[StringTable.Get(29739)] == 4096u)
        {
            if (HyperVHelper.JobCompleted(outParams, scope))
            {
                imageData = (byte[])outParams[StringTable.Get(29727)];
            }
        }
        else if ((uint)outParams[StringTable.Get(29739)] == 0u)
        {
            imageData = (byte[])outParams[StringTable.Get(29727)];
        }
        else
        {
            uint returnValue = (uint)outParams[StringTable.Get(29739)];
            throw new Exception(StringTable.Get(29697) + returnValue);
        }

        inParams.Dispose();
        outParams.Dispose();
        target.Dispose();
        virtualMachine.Dispose();
        managementService.Dispose();
        return GetBase64FromImageData(imageData, PreferedDisplayWidth, PreferedDisplayHeight);
    }

    /// <summary>
    /// Treats the bytes as 16-bit RGB565 pixels, two bytes each, so imageData must hold
    /// width*height*2 bytes: 640x480 needs 614,400. The bitmap is then encoded as PNG, and the PNG
    /// bytes are Base64-encoded.
    /// </summary>
    private static string GetBase64FromImageData(byte[] imageData, int width, int height)
    {
        Bitmap bmp = new Bitmap(width, height, PixelFormat.Format16bppRgb565);
        Rectangle r = new Rectangle(0, 0, width, height);
        BitmapData bmpData = bmp.LockBits(r, ImageLockMode.WriteOnly, PixelFormat.Format16bppRgb565);
        Marshal.Copy(imageData, 0, bmpData.Scan0, width * height * 2);
        bmp.UnlockBits(bmpData);

        string base64 = "";
        using (Stream imageStream = GetStreamFromImage(bmp, ImageFormat.Png))
        {
            byte[] bytes;
            using (MemoryStream ms = new MemoryStream())
            {
                imageStream.CopyTo(ms);
                bytes = ms.ToArray();
            }
            base64 = Convert.ToBase64String(bytes);
        }
        return base64;
    }

    public static Stream GetStreamFromImage(Image input, ImageFormat of)
    {
        MemoryStream ms = new MemoryStream();
        input.Save(ms, of);
        // Rewinds the stream so the caller's CopyTo reads from the start. The caller owns the
        // returned stream and disposes it.
        ms.Seek(0, SeekOrigin.Begin);
        return ms;
    }

    /// <summary>
    /// Null passes through unchanged. Backslashes are doubled first, so the backslashes added for
    /// quotes are not doubled again: O'Brien becomes O\'Brien, and a\b becomes a\\b.
    /// </summary>
    private static string EscapeWqlString(string value)
    {
        if (value == null)
        {
            return value;
        }
        return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
    }
}
