/*
 * Produces a Hyper-V virtual machine thumbnail as a string by one of two routes, a CIM session or
 * System.Management, and GetThumbnail picks the route. Both routes choose the V1 or V2 namespace
 * from the data's version and look up the management service and the machine. They take the first
 * related setting and call a thumbnail method with height, width and that setting. They check the
 * return code, then give the raw bytes with width and height to a conversion helper.
 * ConvertToImageString copies bytes into a 16-bit RGB565 bitmap and turns it into a string.
 * EscapeWqlValue escapes the machine id before it goes into the CIM query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.Versioning;
using System.Security.Principal;
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Module.HyperV;
using DraroTec.Modules.Helper;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    [SupportedOSPlatform("Windows")]
    class HyperVThumbnail
    {
        private static readonly string namespaceV1 = jwewg.odepi(20943);
        private static readonly string namespaceV2 = jwewg.odepi(20961);

        public static string GetThumbnail(DraroTec.ManagementEndpoint.Module.HyperV.HyperVData data, CytaTro.Server.DraroTec.DraroTecRequest request, string virtualMachineId, string connectionType, int height, int width)
        {
            // The CIM route runs when the connection type matches a fixed string or the
            // parameterless helper returns true. Otherwise the System.Management route runs.
            if (dfpogd.dfpofk(connectionType, jwewg.odepi(21515)) || dfpogx.dfpofk())
            {
                return dfpolz.dfpofk(data, request, virtualMachineId, height, width);
            }

            return dfpoma.dfpofk(data, request, virtualMachineId, height, width);
        }

        public static string GetThumbnailCim(DraroTec.ManagementEndpoint.Module.HyperV.HyperVData data, CytaTro.Server.DraroTec.DraroTecRequest request, string virtualMachineId, int height, int width)
        {
            // V2 data selects namespaceV2 and any other version selects namespaceV1. The chosen
            // path is then combined with a value taken from the request.
            string namespacePath = dfpogi.dfpofk(dfpoha.dfpofk(data) == DraroTec.ManagementEndpoint.Module.HyperV.HyperVData.NamespaceVersions.V2 ? namespaceV2 : namespaceV1, dfpohb.dfpofk(request));
            // In the outer finally the session is handed to a helper, whether the method returns
            // or throws.
            Microsoft.Management.Infrastructure.CimSession session = dfpohc.dfpofk(request);
            try
            {
                System.Collections.Generic.IEnumerable<Microsoft.Management.Infrastructure.CimInstance> services = dfpohd.dfpofk(session, namespacePath, jwewg.odepi(21650));
                Microsoft.Management.Infrastructure.CimInstance managementService = null;
                System.Collections.Generic.IEnumerable<Microsoft.Management.Infrastructure.CimInstance> machines;
                Microsoft.Management.Infrastructure.CimInstance machine;
                System.Collections.Generic.IEnumerable<Microsoft.Management.Infrastructure.CimInstance> settings;
                object settingData;
                Microsoft.Management.Infrastructure.CimMethodParametersCollection parameters;
                Microsoft.Management.Infrastructure.CimMethodParameter heightParameter;
                Microsoft.Management.Infrastructure.CimMethodParameter widthParameter;
                Microsoft.Management.Infrastructure.CimMethodParameter targetParameter;
                Microsoft.Management.Infrastructure.CimMethodResult result;
                uint returnValue;
                byte[] imageData;
                string image;
                System.Collections.Generic.IEnumerator<Microsoft.Management.Infrastructure.CimInstance> serviceEnumerator = dfpohe.dfpofk(services);
                Microsoft.Management.Infrastructure.CimInstance service;
                try
                {
                    // Each pass overwrites managementService, so it ends as the last instance
                    // enumerated, or null when the query yields none.
                    while (dfpoil.dfpofk(serviceEnumerator))
                    {
                        service = dfpohf.dfpofk(serviceEnumerator);
                        managementService = service;
                    }
                }
                finally
                {
                    if (serviceEnumerator != null)
                    {
                        dfpofv.dfpofk(serviceEnumerator);
                    }
                }

                // The id passes through EscapeWqlValue before it is placed between two fixed query
                // fragments, so quotes and backslashes in it are escaped inside the literal.
                machines = dfpohd.dfpofk(session, namespacePath, dfpomb.dfpofk(jwewg.odepi(21724), EscapeWqlValue(virtualMachineId), jwewg.odepi(21743)));
                machine = null;
                System.Collections.Generic.IEnumerator<Microsoft.Management.Infrastructure.CimInstance> machineEnumerator = dfpohe.dfpofk(machines);
                Microsoft.Management.Infrastructure.CimInstance currentMachine;
                try
                {
                    // As with the service, the last matching machine is kept, and it stays null if
                    // none match.
                    while (dfpoil.dfpofk(machineEnumerator))
                    {
                        currentMachine = dfpohf.dfpofk(machineEnumerator);
                        machine = currentMachine;
                    }
                }
                finally
                {
                    if (machineEnumerator != null)
                    {
                        dfpofv.dfpofk(machineEnumerator);
                    }
                }

                settings = dfpomc.dfpofk(session, jwewg.odepi(21737), machine, jwewg.odepi(21782), jwewg.odepi(21817), jwewg.odepi(21885), jwewg.odepi(21909));
                settingData = null;
                System.Collections.Generic.IEnumerator<Microsoft.Management.Infrastructure.CimInstance> settingsEnumerator = dfpohe.dfpofk(settings);
                try
                {
                    while (dfpoil.dfpofk(settingsEnumerator))
                    {
                        Microsoft.Management.Infrastructure.CimInstance setting = dfpohf.dfpofk(settingsEnumerator);
                        settingData = setting;
                        // Unlike the two loops above, this one stops after the first item, so
                        // settingData is the first setting, or null when there is none.
                        break;
                    }
                }
                finally
                {
                    if (settingsEnumerator != null)
                    {
                        dfpofv.dfpofk(settingsEnumerator);
                    }
                }

                parameters = dfpomd.dfpofk();
                // Height and width are narrowed to ushort in an unchecked cast, so a value above
                // 65535 wraps (65536 becomes 0).
                heightParameter = dfpome.dfpofk(jwewg.odepi(21949), (object)(ushort)height, Microsoft.Management.Infrastructure.CimFlags.None);
                widthParameter = dfpome.dfpofk(jwewg.odepi(21936), (object)(ushort)width, Microsoft.Management.Infrastructure.CimFlags.None);
                // The setting goes in as a CIM reference rather than an embedded instance.
                targetParameter = dfpomf.dfpofk(jwewg.odepi(21924), settingData, Microsoft.Management.Infrastructure.CimType.Reference, Microsoft.Management.Infrastructure.CimFlags.None);
                dfpomg.dfpofk(parameters, heightParameter);
                dfpomg.dfpofk(parameters, widthParameter);
                dfpomg.dfpofk(parameters, targetParameter);
                result = dfpomh.dfpofk(session, managementService, jwewg.odepi(21979), parameters);
                // Any non-zero return code throws, with the code appended to a fixed message.
                returnValue = (uint)dfpomj.dfpofk(dfpomi.dfpofk(result));
                if (returnValue != 0u)
                {
                    System.Runtime.CompilerServices.DefaultInterpolatedStringHandler message = new System.Runtime.CompilerServices.DefaultInterpolatedStringHandler(52, 1);
                    dfpojp.dfpofk(ref message, jwewg.odepi(22008));
                    message.AppendFormatted<uint>(returnValue);
                    throw dfpogo.dfpofk(dfpojq.dfpofk(ref message));
                }

                // The image bytes come from a named output parameter of the same result.
                imageData = (byte[])dfpomj.dfpofk(dfpoml.dfpofk(dfpomk.dfpofk(result), jwewg.odepi(20999)));
                image = dfpomm.dfpofk(imageData, width, height);
                if (managementService != null)
                {
                    dfpomn.dfpofk(managementService);
                }

                if (managementService != null)
                {
                    dfpomn.dfpofk(managementService);
                }

                return image;
            }
            finally
            {
                if (session != null)
                {
                    dfpofv.dfpofk(session);
                }
            }
        }

        public static string GetThumbnailWmi(DraroTec.ManagementEndpoint.Module.HyperV.HyperVData data, CytaTro.Server.DraroTec.DraroTecRequest request, string virtualMachineId, int height, int width)
        {
            // This check must pass before any System.Management work begins, or the exception
            // built by dfpofn is thrown.
            if (!dfpofm.dfpofk(dfpofl.dfpofk()))
            {
                throw dfpofn.dfpofk();
            }

            // Uses the same namespace choice as the CIM route, with the scope built from the
            // request.
            System.Management.ManagementScope scope = dfpoim.dfpofk(request, dfpoha.dfpofk(data) == DraroTec.ManagementEndpoint.Module.HyperV.HyperVData.NamespaceVersions.V2 ? namespaceV2 : namespaceV1);
            System.Management.ManagementObject managementService = dfpojr.dfpofk(scope, jwewg.odepi(21290));
            System.Management.ManagementObject virtualMachine = dfpofy.dfpofk(virtualMachineId, scope);
            // The related settings are fetched with fixed strings, and only the first one is used
            // below.
            System.Management.ManagementObjectCollection settingsCollection = dfpofz.dfpofk(virtualMachine, jwewg.odepi(21456), jwewg.odepi(21494), null, null, jwewg.odepi(20505), jwewg.odepi(20682), false, null);
            System.Management.ManagementObject settingData = null;
            System.Management.ManagementBaseObject inParameters;
            System.Management.ManagementBaseObject outParameters;
            byte[] imageData;
            System.Management.ManagementObjectCollection.ManagementObjectEnumerator enumerator = dfpofs.dfpofk(settingsCollection);
            try
            {
                while (dfpofu.dfpofk(enumerator))
                {
                    System.Management.ManagementObject current = (System.Management.ManagementObject)dfpoft.dfpofk(enumerator);
                    settingData = current;
                    break;
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    dfpofv.dfpofk(enumerator);
                }
            }

            inParameters = dfpojt.dfpofk(managementService, jwewg.odepi(20731));
            // Unlike the CIM route, height and width are passed as int with no narrowing to
            // ushort.
            dfpojw.dfpofk(inParameters, jwewg.odepi(20760), (object)height);
            dfpojw.dfpofk(inParameters, jwewg.odepi(20751), (object)width);
            dfpojw.dfpofk(inParameters, jwewg.odepi(20739), dfpojv.dfpofk(dfpoju.dfpofk(settingData)));
            outParameters = dfpojx.dfpofk(managementService, jwewg.odepi(20731), inParameters, null);
            imageData = null;
            // For code 4096 the bytes are read only if the helper given the output parameters and
            // scope returns true. Code 0 reads them directly. Any other code, including 4096 when
            // the helper returns false, throws with the code in the message.
            if ((uint)dfpoga.dfpofk(outParameters, jwewg.odepi(20790)) == 4096u && dfpomo.dfpofk(outParameters, scope))
            {
                imageData = (byte[])dfpoga.dfpofk(outParameters, jwewg.odepi(20778));
            }
            else if ((uint)dfpoga.dfpofk(outParameters, jwewg.odepi(20790)) == 0u)
            {
                imageData = (byte[])dfpoga.dfpofk(outParameters, jwewg.odepi(20778));
            }
            else
            {
                uint returnValue = (uint)dfpoga.dfpofk(outParameters, jwewg.odepi(20790));
                System.Runtime.CompilerServices.DefaultInterpolatedStringHandler message = new System.Runtime.CompilerServices.DefaultInterpolatedStringHandler(31, 1);
                dfpojp.dfpofk(ref message, jwewg.odepi(20828));
                message.AppendFormatted<uint>(returnValue);
                throw dfpogo.dfpofk(dfpojq.dfpofk(ref message));
            }

            dfpokg.dfpofk(inParameters);
            dfpokg.dfpofk(outParameters);
            dfpomp.dfpofk(settingData);
            dfpomp.dfpofk(virtualMachine);
            dfpomp.dfpofk(managementService);
            return dfpomm.dfpofk(imageData, width, height);
        }

        private static string ConvertToImageString(byte[] imageData, int width, int height)
        {
            using System.Drawing.Bitmap bitmap = dfpomq.dfpofk(width, height, System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
            // The bitmap is width by height in RGB565, two bytes per pixel, and the using
            // declaration releases it when the method ends.
            System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(0, 0, width, height);
            System.Drawing.Imaging.BitmapData bitmapData = dfpomr.dfpofk(bitmap, bounds, System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
            // The count copied from offset 0 is width*height*2, so an 80 by 60 thumbnail copies
            // 9600 bytes.
            dfpomt.dfpofk(imageData, 0, dfpoms.dfpofk(bitmapData), width * height * 2);
            dfpomu.dfpofk(bitmap, bitmapData);
            string result = "";
            // The bitmap's stream and the MemoryStream are each passed to the same helper in a
            // finally block, even when a step throws.
            System.IO.Stream stream = dfpomw.dfpofk(bitmap, dfpomv.dfpofk());
            try
            {
                byte[] bytes;
                System.IO.MemoryStream memoryStream = dfpomx.dfpofk();
                try
                {
                    dfpomy.dfpofk(stream, memoryStream);
                    bytes = dfpomz.dfpofk(memoryStream);
                }
                finally
                {
                    if (memoryStream != null)
                    {
                        dfpofv.dfpofk(memoryStream);
                    }
                }

                // The bytes gathered from the stream become the returned string through a helper.
                result = dfpona.dfpofk(bytes);
            }
            finally
            {
                if (stream != null)
                {
                    dfpofv.dfpofk(stream);
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the image into a new MemoryStream in the given format, passes the stream with 0
        /// to a helper, and returns the stream open to the caller.
        /// </summary>
        public static System.IO.Stream ToStream(System.Drawing.Image image, System.Drawing.Imaging.ImageFormat format)
        {
            System.IO.MemoryStream stream = dfpomx.dfpofk();
            dfponb.dfpofk(image, stream, format);
            dfponc.dfpofk(stream, 0L);
            return stream;
        }

        private static string EscapeWqlValue(string value)
        {
            // Null and empty input come back unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Backslashes are doubled first so the backslashes added for quotes are not doubled
            // again. For example a'b\c becomes a\'b\\c.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }
    }
}
