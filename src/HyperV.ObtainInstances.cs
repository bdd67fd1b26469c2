/*
 * Turns the byte output of a Hyper-V virtual machine's GetSummaryInformation call into a base64
 * PNG string. ObtainWmiInformationFromVM picks between a CIM-session path and a System.Management
 * path. Both resolve the VM's settings object and call GetSummaryInformation on the management
 * service with PageSize set to the height and PageNumber set to the width. The returned byte array
 * goes to outputData, which treats it as RGB565 pixels, builds a bitmap of the requested size and
 * encodes it through Image2Stream.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using Microsoft.Management.Infrastructure;
using DraroTec.ManagementEndpoint.Module;
using DraroTec.ManagementEndpoint.Module.HyperV;

[SupportedOSPlatform("Windows")]
internal class HyperV_ObtainInstances
{
    /// <summary>
    /// These namespaces are used for every query except the management-service lookup in the V2
    /// path, which always uses the v2 namespace literal.
    /// </summary>
    private static readonly string NamespaceV1 = "root\\virtualization";
    private static readonly string NamespaceV2 = "root\\virtualization\\v2";

    public static string ObtainWmiInformationFromVM(HyperVData _hyperVData, CytaTro.Server.DraroTec.DraroTecRequest _request, string _vmId, string _namespaceVersion, int _height, int _width)
    {
        // The version string only picks the method; inside either method the namespace comes from
        // _hyperVData.vmNamespaceVersion. When isDebug() returns true, the CIM path is taken
        // regardless of the string.
        if (_namespaceVersion == "V2" || SelvaRia.Diagnostics.Debugger.isDebug())
        {
            return ObtainWmiInformationFromVMV2(_hyperVData, _request, _vmId, _height, _width);
        }
        return ObtainWmiInformationFromVMV1(_hyperVData, _request, _vmId, _height, _width);
    }

    public static string ObtainWmiInformationFromVMV2(HyperVData _hyperVData, CytaTro.Server.DraroTec.DraroTecRequest _request, string _vmId, int _height, int _width)
    {
        string _namespaceName = _hyperVData.vmNamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1;
        
        CimSession _session = _request.BuildCimSession();
        try
        {
            IEnumerable<CimInstance> _result_enum =
                RalteBexModuleCIMCommandProvider.EnumInstances(_session, _namespaceName,
                    "Msvm_ComputerSystem",
                    default);
            CimInstance _computerSystem = null;
            // The loop leaves the last enumerated instance in _computerSystem; it plays no part in
            // the method call and is disposed only on success.
            foreach (CimInstance _i in _result_enum)
                _computerSystem = _i;

            // Backslashes are doubled and single quotes escaped before the id goes into the query,
            // so a'b becomes a\'b.
            string _escapedVmId = (_vmId ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            IEnumerable<CimInstance> _result_enum_systemSettingData =
                RalteBexModuleCIMCommandProvider.EnumInstances(_session, _namespaceName,
                    $"Msvm_VirtualSystemSettingData where InstanceID = '{_escapedVmId}'");

            CimInstance _ssdi = null;
            // If several settings match, the last one wins; if none match, _ssdi stays null and is
            // still passed as TargetSystem.
            foreach (CimInstance _instance in _result_enum_systemSettingData)
                _ssdi = _instance;

            IEnumerable<CimInstance> _result_enum_cimMethods =
                RalteBexModuleCIMCommandProvider.EnumInstances(_session, "root\\virtualization\\v2",
                    "Msvm_VirtualSystemManagementService");
            CimInstance _svc_instance = null;
            foreach (CimInstance _i in _result_enum_cimMethods)
            {
                _svc_instance = _i;
                break;
            }

            CimMethodParametersCollection _parms = RalteBexModuleCIMCommandProvider.NewCimMethodParametersCollection();
            // The ushort casts keep only the low 16 bits, so 70000 becomes 4464.
            CimMethodParameter _p1 = RalteBexModuleCIMCommandProvider.NewParam("PageSize", (ushort)_height, 0);
            CimMethodParameter _p2 = RalteBexModuleCIMCommandProvider.NewParam("PageNumber", (ushort)_width, 0);
            CimMethodParameter _p3 = RalteBexModuleCIMCommandProvider.NewParam("TargetSystem", _ssdi, Microsoft.Management.Infrastructure.CimType.Reference);
            RalteBexModuleCIMCommandProvider.AddParam(_parms, _p1);
            RalteBexModuleCIMCommandProvider.AddParam(_parms, _p2);
            RalteBexModuleCIMCommandProvider.AddParam(_parms, _p3);
            CimMethodResult? _rmeth =
                RalteBexModuleCIMCommandProvider.InvokeMethod(_session, _svc_instance, "GetSummaryInformation", _parms);
            uint rv = (uint)RalteBexModuleCIMCommandProvider.ReturnValue(_rmeth);
            // Only Completed is accepted; any other code, including one for a started job, throws
            // here.
            if (rv != ReturnCode.Completed)
            {
                throw new Exception($"No cim method for Getting the wbem class data found ('{rv}') ...");
            }
            else
            {
                var _data = ((byte[])RalteBexModuleCIMCommandProvider.Value(
                    RalteBexModuleCIMCommandProvider.OutParameter(_rmeth), "SummaryInformation"));
                string rt = outputData(_data, _width, _height);

                if (_computerSystem != null)
                {
                    _computerSystem.Dispose();
                }

                return rt;
            }
        }
        finally
        {
            // The finally block releases the session on every path, including the exception above.
            if (_session != null)
            {
                RalteBexModuleCIMCommandProvider.DisposeCimSession(_session); 
            }
        }
    }
    
    public static string ObtainWmiInformationFromVMV1(HyperVData _hyperVData, CytaTro.Server.DraroTec.DraroTecRequest _request, string _vmId, int _height, int _width)
    {
        if (!OperatingSystem.IsWindows())
            throw new PlatformNotSupportedException();

        // The scope's namespace follows vmNamespaceVersion, the same rule as the CIM path.
        System.Management.ManagementScope _sc =
            _request.BuildManagementScope(
                _hyperVData.vmNamespaceVersion == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);
        System.Management.ManagementObject _service = _sc.GetFirstInstance("Msvm_VirtualSystemManagementService");
        System.Management.ManagementObject _vm = _vmId.GetVirtualMachine(_sc);
        // Only the first related settings object is kept.
        System.Management.ManagementObjectCollection _settings = _vm.GetRelated("Msvm_VirtualSystemSettingData", null, null, null, null, null, false, null);
        System.Management.ManagementObject? _setting = null;
        foreach (System.Management.ManagementObject _obj in _settings)
        {
            _setting = _obj;
            break;
        }

        System.Management.ManagementBaseObject _params =  _service.GetMethodParameters("GetSummaryInformation");
        // Unlike the CIM path, these values are set as int without a ushort cast.
        _params.SetPropertyValue("PageSize", _height);
        _params.SetPropertyValue("PageNumber", _width);
        _params.SetPropertyValue("TargetSystem", _setting.Path.Path);

        System.Management.ManagementBaseObject _sysinfo_param =  _service.InvokeMethod("GetSummaryInformation", _params, null);
        byte[] _data = null;

        // A Started return means the work runs as a job, so the data is read only after WaitForJob
        // reports true; Completed allows an immediate read.
        if ((uint)_sysinfo_param.GetPropertyValue("ReturnValue") == ReturnCode.Started)
        {
            if (_sysinfo_param.WaitForJob(_sc))
                _data = (byte[])_sysinfo_param.GetPropertyValue("SummaryInformation");
        }
        else if ((uint)_sysinfo_param.GetPropertyValue("ReturnValue") == ReturnCode.Completed)
        {
            _data = (byte[])_sysinfo_param.GetPropertyValue("SummaryInformation");
        }
        else
        {
            uint rv = (uint)_sysinfo_param.GetPropertyValue("ReturnValue");
            throw new Exception($"No Wmi method for Getting the wbem class data found ('{rv}') ...");
        }

        // These disposals run only when nothing above has thrown.
        _params.Dispose();
        _sysinfo_param.Dispose();
        _setting.Dispose();
        _vm.Dispose();
        _service.Dispose();
        return outputData(_data, _width, _height);
    }

    private static string outputData(byte[] data, int _width, int _height)
    {
        // The bitmap is width by height pixels at 2 bytes per pixel, which matches the byte count
        // copied below.
        System.Drawing.Bitmap _bitmap = new System.Drawing.Bitmap(_width, _height, System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
        System.Drawing.Rectangle _rect = new System.Drawing.Rectangle(0, 0, _width, _height);
        System.Drawing.Imaging.BitmapData _bmpData = _bitmap.LockBits(_rect, System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
        // Copies exactly width*height*2 bytes, so data must hold at least that many; for 80 by 60
        // that is 9600 bytes.
        System.Runtime.InteropServices.Marshal.Copy(data, 0, _bmpData.Scan0, _width * _height * 2);
        _bitmap.UnlockBits(_bmpData);

        string _base64Png = "";
        // The PNG stream is copied into a second MemoryStream to get its bytes for base64
        // encoding, and the using block disposes the stream from Image2Stream.
        using (System.IO.Stream _stream = Image2Stream(_bitmap, System.Drawing.Imaging.ImageFormat.Png))
        {
            byte[] bytes;
            using (var memory = new System.IO.MemoryStream())
            {
                _stream.CopyTo(memory);
                bytes = memory.ToArray();
            }
            _base64Png = Convert.ToBase64String(bytes);
        }

        return _base64Png;
    }
    
    public static System.IO.Stream Image2Stream(System.Drawing.Image image, System.Drawing.Imaging.ImageFormat format)
    {
        var ms = new System.IO.MemoryStream();
        image.Save(ms, format);
        // Rewinding to 0 lets the caller read the image from the start; the caller owns the
        // returned stream and must dispose it.
        ms.Position = 0;
        return ms;
    }
}
