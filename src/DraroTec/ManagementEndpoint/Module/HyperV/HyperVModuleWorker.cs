/*
 * Produces a base64-encoded PNG thumbnail of a Hyper-V virtual machine's screen, fetched from the
 * host's virtualization WMI namespace. GetThumbnail chooses between a CIM session path
 * (GetScreenDataEx) and a System.Management path (GetScreenData). Both paths find the management
 * service, the machine by its name and the machine's first associated settings object, then call
 * GetVirtualSystemThumbnailImage with the requested size. The raw pixel bytes from either path go
 * through EncodeImage, which expects 16-bit RGB565 data of exactly width times height pixels.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Drawing;
using System.Drawing.Imaging;

using Microsoft.Management.Infrastructure;
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Module.Helper;
using System.Management;


namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    [SupportedOSPlatform("Windows")]
    internal class HyperVModuleWorker
    {
        /// <summary>
        /// These are composite-format templates in which {0} is filled with the host machine name.
        /// NamespaceV2 is used only when the data reports the V2 namespace version.
        /// </summary>
        private static readonly string NamespaceV1 = @"\\{0}\root\virtualization";
        private static readonly string NamespaceV2 = @"\\{0}\root\virtualization\v2";

        /// <summary>
        /// The CIM path is used when CommandProvider is ".cimmode" or CIM is the default. For
        /// example, CommandProvider "wmi" with CIM not the default goes to GetScreenData.
        /// </summary>
        public static string GetThumbnail(HyperVData data, DraroTecRequest request, string InstanceID, string CommandProvider, int BufferWidth, int BufferHeight)
        {
            if (CommandProvider != ".cimmode" && !CimManager.UseCIMByDefault())
            {
                return GetScreenData(data, request, InstanceID, BufferWidth, BufferHeight);
            }
            return GetScreenDataEx(data, request, InstanceID, BufferWidth, BufferHeight);
        }
        public static string GetScreenDataEx(HyperVData data, DraroTecRequest request, string instanceID, int setWidth, int setHeight)
        {
            string namespaceString = string.Format((HyperVData.NamespaceVersions.V2 == data.NamespaceVersion) ? NamespaceV2 : NamespaceV1, request.GetHostMachineName());

            using (CimSession session = CimManager.CreateCimSession(request))
            {
                CimInstance managementService = null;
                // The loop keeps the last instance returned, so with several service instances the
                // final one is used. With none, managementService stays null.
                foreach (CimInstance info in CimManager.QueryInstanceSync(session, namespaceString, "SELECT * FROM Msvm_VirtualSystemManagementService"))
                {
                    managementService = info;
                }

                CimInstance targetComputer = null;
                // InstanceID is escaped before it goes inside the quoted WQL literal. As above,
                // the last matching machine wins.
                foreach (CimInstance computerInfo in CimManager.QueryInstanceSync(session, namespaceString, "SELECT * FROM Msvm_ComputerSystem WHERE Name = '" + EscapeWql(instanceID) + "'"))
                {
                    targetComputer = computerInfo;
                }

                CimInstance cimInstance = null;
                // Only the first settings object associated through Msvm_SettingsDefineState is
                // kept. It becomes the TargetSystem reference below.
                foreach (CimInstance instance in session.EnumerateAssociatedInstances(namespaceString, targetComputer, "Msvm_SettingsDefineState", "Msvm_VirtualSystemSettingData", "ManagedElement", "SettingData"))
                {
                    cimInstance = instance;
                    break;
                }

                // Create parameters for the snapshot
                CimMethodParametersCollection methodParams = new CimMethodParametersCollection();

                // Width and height are cast to ushort, so they must lie in 0 to 65535, and larger
                // values wrap.
                CimMethodParameter paramWidth = CimMethodParameter.Create("WidthPixels", (ushort)setWidth, CimFlags.None);
                CimMethodParameter paramHeight = CimMethodParameter.Create("HeightPixels", (ushort)setHeight, CimFlags.None);
                CimMethodParameter paramTargetSystem = CimMethodParameter.Create("TargetSystem", cimInstance, Microsoft.Management.Infrastructure.CimType.Reference, CimFlags.None);
                methodParams.Add(paramWidth);
                methodParams.Add(paramHeight);
                methodParams.Add(paramTargetSystem);

                CimMethodResult methodResult = session.InvokeMethod(managementService, "GetVirtualSystemThumbnailImage", methodParams);

                // Get the result
                var snapshotResult = (uint)methodResult.ReturnValue.Value;
                // Unlike GetScreenData, this path accepts only an immediate completion code and
                // never waits on a job.
                if (snapshotResult != ReturnCode.Completed)
                {
                    throw new Exception($"Could not create snapshot {snapshotResult}");
                }

                // Get the binary blob
                byte[] imageData = (byte[])methodResult.OutParameters["ImageData"].Value;

                // The requested size decides how the bytes are laid out, not a size read from the
                // result.
                string base64Data = EncodeImage(imageData, setWidth, setHeight);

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

            // The version choice mirrors the CIM path, with the scope built from the request.
            ManagementScope scope = ManagementObjectFactory.CreateScope(request, (HyperVData.NamespaceVersions.V2 == data.NamespaceVersion) ? NamespaceV2 : NamespaceV1);

            ManagementObject managementService = ManagementHelper.GetServiceObject(scope, "Msvm_VirtualSystemManagementService");
            ManagementObject targetComputer = ManagementHelper.GetVirtualMachine(InstanceID, scope);
            // This follows Msvm_SettingsDefineState from the machine (ManagedElement role) to its
            // settings (SettingData role). Only the first related object is used below.
            ManagementObjectCollection relatedSettings = targetComputer.GetRelated("Msvm_VirtualSystemSettingData", "Msvm_SettingsDefineState", null, null, "SettingData", "ManagedElement", false, null);

            ManagementObject virtualSystemSetting = null;
            foreach (ManagementObject setting in relatedSettings)
            {
                virtualSystemSetting = setting;
                break;
            }

            // Create parameters for the snapshot
            ManagementBaseObject methodParams = managementService.GetMethodParameters("GetVirtualSystemThumbnailImage");
            methodParams["WidthPixels"] = BufferWidth;
            methodParams["HeightPixels"] = BufferHeight;
            // TargetSystem receives the settings object's WMI path string rather than the object
            // itself.
            methodParams["TargetSystem"] = virtualSystemSetting.Path.Path;

            ManagementBaseObject methodResult = managementService.InvokeMethod("GetVirtualSystemThumbnailImage", methodParams, null);

            byte[] imageData = null;
            // A Started code means an asynchronous job, and the image is read only if WaitForJob
            // reports success. If the wait returns false, control falls to the Completed check and
            // then to the throw.
            if ((uint)methodResult["ReturnValue"] == ReturnCode.Started && ManagementHelper.WaitForJob(methodResult, scope))
            {
                imageData = (byte[])methodResult["ImageData"];
            }
            else if ((uint)methodResult["ReturnValue"] == ReturnCode.Completed)
            {
                imageData = (byte[])methodResult["ImageData"];
            }
            else
            {
                uint snapshotResult = (uint)methodResult["ReturnValue"];
                throw new Exception($"Could not create snapshot {snapshotResult}");
            }

            methodParams.Dispose();
            methodResult.Dispose();
            virtualSystemSetting.Dispose();
            targetComputer.Dispose();
            managementService.Dispose();

            return EncodeImage(imageData, BufferWidth, BufferHeight);
        }

        #region Utils

        static string EscapeWql(string value)
        {
            // Backslashes are doubled first so that the backslashes added for quotes are not
            // doubled again. For example, O'Brien becomes O\'Brien, and a null input returns null.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Builds a bitmap of the expected size, fills it from the raw bytes, saves it as PNG and
        /// returns the PNG bytes as base64.
        /// </summary>
        static string EncodeImage(byte[] bytes, int expectedWidth, int expectedHeight)
        {
            using var bitmap = new Bitmap(expectedWidth, expectedHeight, PixelFormat.Format16bppRgb565);
            var rect = new Rectangle(0, 0, expectedWidth, expectedHeight);
            var bitmapData = bitmap.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format16bppRgb565);

            // Exactly width*height*2 bytes are copied. For example, 80x60 needs 9600 bytes, and a
            // shorter array makes Marshal.Copy throw.
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, bitmapData.Scan0, expectedWidth * expectedHeight * 2); // 16 bits = two bytes per pixel

            // The bits are unlocked before the bitmap is saved, so the written pixels are part of
            // the image that gets encoded.
            bitmap.UnlockBits(bitmapData);

            // Convert to base64
            using var imageStream = ToStream(bitmap, ImageFormat.Png);

            byte[] raw;
            using (var stream = new MemoryStream())
            {
                // The PNG stream is copied into a second buffer to obtain the byte array Convert
                // needs.
                imageStream.CopyTo(stream);
                raw = stream.ToArray();
            }

            return Convert.ToBase64String(raw);
        }


        /// <summary>
        /// Returns the stream rewound to position 0 so a caller can read the encoded image from its
        /// start. The caller owns the stream and disposes it.
        /// </summary>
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
