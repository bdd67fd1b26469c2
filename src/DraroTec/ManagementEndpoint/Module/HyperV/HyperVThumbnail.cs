/*
 * Fetches a small image of one virtual machine from its host by invoking a method on a management
 * service object, then hands the returned bytes to an encoder that yields a string. GetThumbnail
 * chooses a route from the mode and a second condition. Each public route follows the same order:
 * pick a namespace from the data's version, look up the service and the machine, take the
 * machine's first related setting, pass height, width and that setting to the method, then check
 * the return code before reading the image bytes. A failing return code always ends in an
 * exception whose message carries the code.
 */
using System.IO;
using SelvaRia;
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Module.HyperV;
using System.Runtime.CompilerServices;
using System.Drawing.Imaging;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Management;
using Microsoft.Management.Infrastructure;
namespace DraroTec.ManagementEndpoint.Module.HyperV{
    [System.Runtime.Versioning.SupportedOSPlatform("Windows")]
    internal class HyperVThumbnail{
        /// <summary>
        /// Only a version of V2 in the data selects NamespaceV2; every other version falls back to
        /// NamespaceV1, in both routes.
        /// </summary>
        static readonly string NamespaceV1 = irfkn.txexq(19131);
        static readonly string NamespaceV2 = irfkn.txexq(19101);
        public static string GetThumbnail(HyperVData data, DraroTecRequest request, string vmId, string mode, int height, int width) {
            // Both branches get the same arguments; mode only chooses the route and is not passed
            // on.
            if (qqaodz.qqaodg(mode, irfkn.txexq(20784)) || qqaoet.qqaodg()) return qqaojw.qqaodg(data, request, vmId, height, width);
            else return qqaojx.qqaodg(data, request, vmId, height, width);
        }
        public static string GetThumbnailCim(HyperVData data, DraroTecRequest request, string vmId, int height, int width) {
            var namespacePath = qqaoee.qqaodg(qqaoew.qqaodg(data) == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1, qqaoex.qqaodg(request));
            using(var session = qqaoey.qqaodg(request)){
                var services = qqaoez.qqaodg(session, namespacePath, irfkn.txexq(18421));
                CimInstance service = null;
                // Keeps the last instance the query yields, so with several matches only the final
                // one is used; with none, service stays null and goes to the method call as null.
                foreach(var instance in services){
                    service = instance;
                }
                // The id is escaped before it is placed inside the query text, so a quote or
                // backslash in it cannot end the literal early.
                var machines = qqaoez.qqaodg(session, namespacePath, qqaojy.qqaodg(irfkn.txexq(18360), EscapeWqlString(vmId), irfkn.txexq(18302)));
                CimInstance machine = null;
                foreach(var instance in machines){
                    machine = instance;
                }
                var settings = qqaojz.qqaodg(session, irfkn.txexq(18296), machine, irfkn.txexq(18265), irfkn.txexq(18208), irfkn.txexq(18669), irfkn.txexq(18633));
                CimInstance setting = null;
                // Unlike the service and machine loops above, this one stops at the first related
                // setting.
                foreach(var instance in settings){
                    setting = instance;
                    break;
                }
                var parameters = qqaoka.qqaodg();
                // Height and width are narrowed to ushort, so values outside 0 to 65535 wrap; for
                // example, 70000 becomes 4464.
                var heightParameter = qqaokb.qqaodg(irfkn.txexq(18653), (ushort)height, CimFlags.None);
                var widthParameter = qqaokb.qqaodg(irfkn.txexq(18606), (ushort)width, CimFlags.None);
                var settingParameter = qqaokc.qqaodg(irfkn.txexq(18616), setting, Microsoft.Management.Infrastructure.CimType.Reference, CimFlags.None);
                qqaokd.qqaodg(parameters, heightParameter);
                qqaokd.qqaodg(parameters, widthParameter);
                qqaokd.qqaodg(parameters, settingParameter);
                var result = qqaoke.qqaodg(session, service, irfkn.txexq(18536), parameters);
                var returnValue = (uint)qqaokg.qqaodg(qqaokf.qqaodg(result));
                // Any nonzero code aborts before the image data is read, and the code is appended
                // to the message text.
                if(returnValue != 0){
                    // 52 and 1 size the handler for the literal text and one formatted value.
                    var message = new DefaultInterpolatedStringHandler(52, 1);
                    qqaohl.qqaodg(ref message, irfkn.txexq(18499));
                    qqaokh.qqaodg(ref message, returnValue);
                    throw qqaoek.qqaodg(qqaohn.qqaodg(ref message));
                }
                var imageData = (byte[])qqaokg.qqaodg(qqaokj.qqaodg(qqaoki.qqaodg(result), irfkn.txexq(18939)));
                var image = qqaokk.qqaodg(imageData, width, height);
                // Service and machine are released only after the image is built, and only when
                // their loops found an instance.
                if(service != null) qqaokl.qqaodg(service);
                if(machine != null) qqaokl.qqaodg(machine);
                return image;
            }
        }
        public static string GetThumbnailWmi(HyperVData data, DraroTecRequest request, string vmId, int height, int width) {
            if (!qqaodi.qqaodg(qqaodh.qqaodg())) throw qqaodj.qqaodg();
            var scope = qqaogi.qqaodg(request, qqaoew.qqaodg(data) == HyperVData.NamespaceVersions.V2 ? NamespaceV2 : NamespaceV1);
            var service = qqaoho.qqaodg(scope, irfkn.txexq(18824));
            var machine = qqaodu.qqaodg(vmId, scope);
            var settings = qqaodv.qqaodg(machine, irfkn.txexq(18788), irfkn.txexq(18762), null, null, irfkn.txexq(18733), irfkn.txexq(18721), false, null);
            ManagementObject setting = null;
            foreach(ManagementObject instance in settings){
                setting = instance;
                break;
            }
            // The same method name both fetches the input template and is invoked below, which
            // keeps the two paired.
            var inParameters = qqaohq.qqaodg(service, irfkn.txexq(18742));
            // Unlike the other route, height and width go in as int with no narrowing.
            qqaoht.qqaodg(inParameters, irfkn.txexq(18711), height);
            qqaoht.qqaodg(inParameters, irfkn.txexq(19178), width);
            qqaoht.qqaodg(inParameters, irfkn.txexq(19198), qqaohs.qqaodg(qqaohr.qqaodg(setting)));
            var outParameters = qqaohu.qqaodg(service, irfkn.txexq(18742), inParameters, null);
            byte[] imageData = null;
            // On code 4096, the image bytes are read only if qqaokm.qqaodg accepts the outputs
            // against the scope. Code 0 reads them directly, and any other code, or a 4096 whose
            // job is not accepted, throws.
            if((uint)qqaodw.qqaodg(outParameters, irfkn.txexq(19149)) == 4096 && qqaokm.qqaodg(outParameters, scope)){
                imageData = (byte[])qqaodw.qqaodg(outParameters, irfkn.txexq(19137));
            }else if((uint)qqaodw.qqaodg(outParameters, irfkn.txexq(19149)) == 0){
                imageData = (byte[])qqaodw.qqaodg(outParameters, irfkn.txexq(19137));
            }else{
                var returnValue = (uint)qqaodw.qqaodg(outParameters, irfkn.txexq(19149));
                var message = new DefaultInterpolatedStringHandler(31, 1);
                qqaohl.qqaodg(ref message, irfkn.txexq(19163));
                qqaokh.qqaodg(ref message, returnValue);
                throw qqaoek.qqaodg(qqaohn.qqaodg(ref message));
            }
            qqaoid.qqaodg(inParameters);
            qqaoid.qqaodg(outParameters);
            qqaokn.qqaodg(setting);
            qqaokn.qqaodg(machine);
            qqaokn.qqaodg(service);
            return qqaokk.qqaodg(imageData, width, height);
        }
        private static string EscapeWqlString(string value) {
            // A null value is returned as null instead of throwing.
            if (value == null) return null;
            // Backslashes are doubled first, so the backslashes added before quotes are not
            // doubled again; for example, a'b\c becomes a\'b\\c.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }
        static string EncodeImage(byte[] pixels, int width, int height) {
            // This format stores two bytes per pixel, which is why the copy below moves
            // width*height*2 bytes; an 80 by 60 image needs 9600, and pixels must hold at least
            // that many.
            using var bitmap = qqaoko.qqaodg(width, height, PixelFormat.Format16bppRgb565);
            var area = new Rectangle(0, 0, width, height);
            var bitmapData = qqaokp.qqaodg(bitmap, area, ImageLockMode.WriteOnly, PixelFormat.Format16bppRgb565);
            qqaokr.qqaodg(pixels, 0, qqaokq.qqaodg(bitmapData), width * height * 2);
            qqaoks.qqaodg(bitmap, bitmapData);
            string encoded = "";
            using(var imageStream = qqaoku.qqaodg(bitmap, qqaokt.qqaodg())){
                byte[] bytes;
                using(var memoryStream = qqaokv.qqaodg()){
                    qqaokw.qqaodg(imageStream, memoryStream);
                    bytes = qqaokx.qqaodg(memoryStream);
                }
                encoded = qqaoky.qqaodg(bytes);
            }
            return encoded;
        }
        /// <summary>
        /// The returned stream is not disposed here, so the caller owns it and must dispose it.
        /// </summary>
        public static Stream ToStream(Image image, ImageFormat format) {
          MemoryStream memoryStream = qqaokv.qqaodg();
          qqaokz.qqaodg(image, memoryStream, format);
          qqaola.qqaodg(memoryStream, 0L);
          return memoryStream;        }
    }
}
