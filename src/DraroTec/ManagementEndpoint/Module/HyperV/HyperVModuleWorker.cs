using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Drawing;
using System.Drawing.Imaging;

using Microsoft.Management.Infrastructure;
using CytaTro.Server.DraroTec;
using System.Management;


namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    [SupportedOSPlatform("Windows")]
    internal class HyperVModuleWorker
    {
        private static readonly string NamespaceV1 = "";
        private static readonly string NamespaceV2 = "";

        public static string ExecuteMethod(HyperVData data, DraroTecRequest request, string InstanceID, string MethodName, int BufferWidth, int BufferHeight)
        {
            if (MethodName != "" && !HyperVAPI.IsCimPreferred())
            {
                return GetScreenData(data, request, InstanceID, BufferWidth, BufferHeight);
            }
            return GetScreenDataEx(data, request, InstanceID, BufferWidth, BufferHeight);
        }
        public static string GetScreenDataEx(HyperVData data, DraroTecRequest request, string instanceID, int setWidth, int setHeight)
        {
            string namespaceString = string.Format((HyperVData.NamespaceVersions.V2 == data.NamespaceVersion) ? NamespaceV2 : NamespaceV1, HyperVAPI.GetHostName(request));

            using (CimSession session = HyperVAPI.CreateCimSession(request))
            {
                CimInstance managementService = null;
                foreach (CimInstance info in HyperVAPI.QueryInstances(session, namespaceString, ""))
                {
                    managementService = info;
                }

                CimInstance targetComputer = null;
                foreach (CimInstance computerInfo in HyperVAPI.QueryInstances(session, namespaceString, "" + EscapeWql(instanceID) + ""))
                {
                    targetComputer = computerInfo;
                }

                CimInstance cimInstance = null;
                foreach (CimInstance instance in session.EnumerateAssociatedInstances("", targetComputer, "", "", "", ""))
                {
                    cimInstance = instance;
                    break;
                }

                // Create parameters for the snapshot
                CimMethodParametersCollection methodParams = new CimMethodParametersCollection();

                CimMethodParameter paramWidth = CimMethodParameter.Create("", (ushort)setWidth, CimFlags.None);
                CimMethodParameter paramHeight = CimMethodParameter.Create("", (ushort)setHeight, CimFlags.None);
                CimMethodParameter paramTargetSystem = CimMethodParameter.Create("", cimInstance, Microsoft.Management.Infrastructure.CimType.Reference, CimFlags.None);
                methodParams.Add(paramWidth);
                methodParams.Add(paramHeight);
                methodParams.Add(paramTargetSystem);

                CimMethodResult methodResult = session.InvokeMethod(managementService, "InvokeMethod", methodParams);

                // Get the result
                var snapshotResult = (uint)methodResult.ReturnValue.Value;
                if (snapshotResult != 0)
                {
                    throw new Exception($"Could not create snapshot {snapshotResult}");
                }

                // Get the binary blob
                byte[] imageData = (byte[])methodResult.OutParameters["ImageData"].Value;

                string base64Data = EncodeImage(imageData, setHeight, setWidth);

                if (managementService != null)
                {
                    managementService.Dispose();
                }
                if (managementService != null)
                {
                    managementService.Dispose();
                }

                return base64Data;
            }

        }
        public static string GetScreenData(HyperVData data, DraroTecRequest request, string InstanceID, int BufferWidth, int BufferHeight)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }

            ManagementScope scope = HyperVAPI.CreateManagementScope(request, (HyperVData.NamespaceVersions.V2 == data.NamespaceVersion) ? NamespaceV2 : NamespaceV1);

            ManagementObject managementService = HyperVAPI.GetFirstInstance(scope, "");
            ManagementObject targetComputer = HyperVAPI.GetVirtualMachine(InstanceID, scope);
            ManagementObjectCollection relatedSettings = targetComputer.GetRelated("", "", null, null, "", "", false, null);

            ManagementObject virtualSystemSetting = null;
            foreach (ManagementObject setting in relatedSettings)
            {
                virtualSystemSetting = setting;
                break;
            }

            // Create parameters for the snapshot
            ManagementBaseObject methodParams = managementService.GetMethodParameters("");
            methodParams[""] = BufferWidth;
            methodParams[""] = BufferHeight;
            methodParams[""] = virtualSystemSetting.Path.Path;

            ManagementBaseObject methodResult = managementService.InvokeMethod("", methodParams, null);

            byte[] imageData = null;
            if ((uint)methodResult[""] == 4096)
            {
                if (HyperVAPI.WaitForJob(methodResult, scope))
                {
                    imageData = (byte[])methodResult[""];
                }
            }
            else if ((uint)methodResult[""] == 0)
            {
                imageData = (byte[])methodResult[""];
            }
            else
            {
                uint snapshotResult = (uint)methodResult[""];
                throw new Exception($"Could not create snapshot {snapshotResult}");
            }

            methodParams.Dispose();
            methodResult.Dispose();
            virtualSystemSetting.Dispose();
            targetComputer.Dispose();
            managementService.Dispose();

            return EncodeImage(imageData, BufferHeight, BufferWidth);
        }

        #region Utils

        static string EscapeWql(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }

        static string EncodeImage(byte[] bytes, int expectedWidth, int expectedHeight)
        {
            var bitmapData = new Bitmap(expectedWidth, expectedHeight, PixelFormat.Format16bppRgb565);
            var rect = new Rectangle(0, 0, expectedWidth, expectedHeight);
            var data = bitmapData.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format16bppRgb565);

            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, data.Scan0, expectedWidth * expectedHeight * 2); // 16 bits = two bytes per pixel

            bitmapData.UnlockBits(data);

            // Convert to base64
            using var imageStream = ToStream(bitmapData, ImageFormat.Png);

            byte[] raw;
            using (var stream = new MemoryStream())
            {
                imageStream.CopyTo(stream);
                raw = stream.ToArray();
            }

            return Convert.ToBase64String(raw);
        }


        public static Stream ToStream(Image image, ImageFormat format)
        {
            var stream = new MemoryStream();
            image.Save(stream, format);
            stream.Position = 0;

            return stream;
        }
        #endregion
    }

}
