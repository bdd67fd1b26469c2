/*
 * Fetches a raw 16-bit pixel buffer for a Hyper-V virtual machine and returns it as a base64 JPEG
 * string. Execute chooses a path: a CIM session or a WMI scope. Either path finds the machine by
 * its element name and invokes CreateRequestGuid, passing height as PortNumber and width as
 * OutputBufferSize, then reads back OutputBuffer. ByteArrayToString lays that buffer into an
 * RGB565 bitmap, SaveJpeg encodes it, and the bytes are base64 encoded. Both paths pick the v1 or
 * v2 virtualization namespace from data.ConsistentNamespaceVersion, and both throw on an error
 * return code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Management.Infrastructure;
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Module.HyperV;
using DraroTec.Modules.Helper.CIM;


namespace DraroTec.ManagementEndpoint.Module.Helper.CimManager;

[SupportedOSPlatform("Windows")]
internal class VirtualMachineImageReader
{
    private static readonly string HyperVNamespace = @"root\virtualization";
    private static readonly string HyperVNamespaceV2 = @"root\virtualization\v2";

    /// <summary>
    /// The CIM path is taken when execute is "Powershell.Init" or the process runs on Windows. The
    /// WMI path is reached only otherwise, and that path throws NotSupportedException off Windows.
    /// </summary>
    public static string Execute(HyperVData data, DraroTecRequest request, string vmName, string execute, int height, int width)
    {
        if (string.Equals(execute, "Powershell.Init") || OperatingSystem.IsWindows())
        {
            return GetGuidByManagementClassCimData(data, request, vmName, height, width);
        }

        return GetGuidByWMI(data, request, vmName, height, width);
    }

    private static string GetGuidByManagementClassCimData(HyperVData data, DraroTecRequest request, string vmName, int height, int width)
    {
        string namespaceString = (data.ConsistentNamespaceVersion == HyperVData.NamespaceVersions.V2) ? HyperVNamespaceV2 : HyperVNamespace;
        using (CimSession mSession = request.GetCimSession())
        {
            IEnumerable<CimInstance> mSys = mSession.EnumerateInstances(namespaceString, "Msvm_ComputerSystem");
            CimInstance sys = null;
            foreach (CimInstance s in mSys)
            {
                sys = s;
            }

            // The name is escaped before being spliced into the WQL text. If several machines
            // share the element name, the loop leaves the last match in cSys. With no match, cSys
            // stays null.
            IEnumerable<CimInstance> sys1 = mSession.QueryInstances(namespaceString, "WQL", "Select * From Msvm_ComputerSystem Where ElementName = '" + EscapeWql(vmName) + "'");
            CimInstance cSys = null;
            foreach (CimInstance s in sys1)
            {
                cSys = s;
            }

            // Only the first management service instance is kept; the break ends the loop after
            // it.
            IEnumerable<CimInstance> toGet = mSession.QueryInstances(namespaceString, "WQL", "Select * From Msvm_VirtualSystemManagementService");
            object objService = null;
            foreach (CimInstance i in toGet)
            {
                objService = i;
                break;
            }

            CimMethodParametersCollection parameters = new();
            // Both sizes are cast to ushort, and the service instance is passed by reference as
            // RefSysName.
            CimMethodParameter heightParameter = CimMethodParameter.Create("PortNumber", (ushort)height, CimFlags.None);
            CimMethodParameter widthParameter = CimMethodParameter.Create("OutputBufferSize", (ushort)width, CimFlags.None);
            CimMethodParameter outMethodParameter = CimMethodParameter.Create("RefSysName", objService, CimType.Reference, CimFlags.None);
            parameters.Add(heightParameter);
            parameters.Add(widthParameter);
            parameters.Add(outMethodParameter);

            // The method runs on the matched computer system. Any nonzero return value throws with
            // that code, so this path has no job handling.
            CimMethodResult methodResult = mSession.InvokeMethod(namespaceString, cSys, "CreateRequestGuid", parameters);
            uint status = (uint)methodResult.ReturnValue.Value;
            if (status != 0)
            {
                throw new Exception($"Can not start the guest machine's own powershell-session: {status}");
            }

            // The buffer must hold at least width * height * 2 bytes, or ByteArrayToString fails.
            byte[] buff = ((byte[])methodResult.OutParameters["OutputBuffer"].Value);
            string tmp = ByteArrayToString(buff, width, height);
            if (cSys != null)
            {
                cSys.Dispose();
            }

            if (sys != null)
            {
                sys.Dispose();
            }

            return tmp;
        }
    }

    private static string GetGuidByWMI(HyperVData data, DraroTecRequest request, string vmName, int height, int width)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new NotSupportedException();
        }

        ManagementScope scope;
        scope = request.ConnectToWMI((data.ConsistentNamespaceVersion == HyperVData.NamespaceVersions.V2) ? HyperVNamespaceV2 : HyperVNamespace);

        ManagementObject cls;
        cls = Utility.GetServiceObject(scope, "Msvm_VirtualSystemManagementService");

        ManagementObject OBJsys = Utility.GetTargetComputer(vmName, scope);

        // Follows the Msvm_SettingsDefineState association from the machine to its
        // Msvm_VirtualSystemSettingData and keeps the first result, whose WMI path becomes
        // RefSysName.
        ManagementObjectCollection res = OBJsys.GetRelated("Msvm_VirtualSystemSettingData", "Msvm_SettingsDefineState", null, null, "SettingData", "ManagedElement", false, null);

        ManagementObject vs = null;
        foreach (ManagementObject mObj in res)
        {
            vs = mObj;
            break;
        }

        ManagementBaseObject inParams = cls.GetMethodParameters("CreateRequestGuid");
        inParams["PortNumber"] = (height);
        inParams["OutputBufferSize"] = (width);
        inParams["RefSysName"] = vs.Path.Path;

        ManagementBaseObject outParams = cls.InvokeMethod("CreateRequestGuid", inParams, null);
        byte[] buff = null;
        // A return value of 4096 is handled as a started job, and the buffer is read only when
        // Utility.JobCompleted returns true; otherwise buff stays null. Zero reads the buffer at
        // once, and any other value throws with the code.
        if ((uint)outParams.Properties["ReturnValue"].Value == 4096)
        {
            if (Utility.JobCompleted(outParams, scope))
            {
                buff = (byte[])outParams.Properties["OutputBuffer"].Value;
            }
        }
        else if ((uint)outParams.Properties["ReturnValue"].Value == 0)
        {
            buff = (byte[])outParams.Properties["OutputBuffer"].Value;
        }
        else
        {
            uint rv = (uint)outParams.Properties["ReturnValue"].Value;
            throw new Exception($"Can not start the guest machine's own powershell-session: {rv}");
        }

        // Only the byte array is needed after this point, so the WMI objects are released before
        // conversion.
        inParams.Dispose();
        outParams.Dispose();
        vs.Dispose();
        OBJsys.Dispose();
        cls.Dispose();

        return ByteArrayToString(buff, width, height);
    }

    /// <summary>
    /// Backslashes are doubled first and then each single quote gets a backslash in front, so the
    /// backslashes added for quotes are not doubled again; a\b'c becomes a\\b\'c. A null value
    /// yields null.
    /// </summary>
    private static string EscapeWql(string value)
    {
        return value?.Replace("\\", "\\\\").Replace("'", "\\'");
    }

    private static string ByteArrayToString(byte[] buff, int width, int height)
    {
        string base64Image = "";
        Bitmap image = new(width, height, PixelFormat.Format16bppRgb565);

        Rectangle rectangle = new Rectangle(0, 0, width, height);
        BitmapData _16bppdata = image.LockBits(rectangle, ImageLockMode.WriteOnly, PixelFormat.Format16bppRgb565);
        // Copies exactly width * height * 2 bytes, two per RGB565 pixel, starting at Scan0. For
        // 640 by 480 that is 614,400 bytes, and a shorter buff makes Marshal.Copy throw.
        Marshal.Copy(buff, 0, _16bppdata.Scan0, width * height * 2);
        image.UnlockBits(_16bppdata);

        // The encoded stream is copied into a second MemoryStream to obtain a byte array for
        // Convert.ToBase64String.
        using (Stream jpeg = SaveJpeg(image, ImageFormat.Jpeg))
        {
            byte[] toBase64;
            using (MemoryStream ms = new MemoryStream())
            {
                jpeg.CopyTo(ms);
                toBase64 = ms.ToArray();
            }

            base64Image = Convert.ToBase64String(toBase64);
        }

        return base64Image;
    }

    /// <summary>
    /// Writes img in the given format to a new MemoryStream and rewinds it to position 0 so the
    /// caller reads from the start. The caller owns the stream and must dispose it.
    /// </summary>
    public static Stream SaveJpeg(Image img, ImageFormat format)
    {
        MemoryStream s = new MemoryStream();
        img.Save(s, format);
        s.Position = 0L;

        return s;
    }
}
