/*
 * Loads a byte table once, in the static constructor, from an embedded manifest resource and lets
 * callers read typed values at byte offsets into it. The resource name comes from a Base64 literal
 * decoded as UTF-8. The resource stream is passed with 97L to ServerFileToken.IncreaseReference,
 * and its result becomes the table. The Int32, Int64, Single and Double readers call BitConverter
 * at the given offset, so the offset plus the value's width must stay inside the table. The array
 * overload reads a length prefix and copies that many bytes out.
 */
using System;
using RoyalCommon.Server;
using System.Drawing.Imaging;
using System.Management;
using RoyalUtils;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
	sealed class ConditionResolverFileToken
    {
        /// <summary>
        /// Every reader indexes this array, so it must be set before first use, which the static
        /// constructor guarantees.
        /// </summary>
        internal static readonly byte[] ContentDefinitions;
        static ConditionResolverFileToken()
		{
			if (ContentDefinitions == null) 
			{
				String generatedDocument = "Um95YWxTZXJ2ZXIuTWFuYWdlbWVudEVuZHBvaW50Lk1vZHVsZS5IeXBlclYl";
				Byte[] RxP = Convert.FromBase64String(generatedDocument);
				generatedDocument = System.Text.Encoding.UTF8.GetString(RxP, 0, RxP.Length);
				System.IO.Stream versionSplitter = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(generatedDocument);
                ContentDefinitions = ServerFileToken.IncreaseReference(97L, versionSplitter);
			}
		}

        internal static Int32 IncreaseReference(Int32 ControlDefinitions) { return BitConverter.ToInt32(ConditionResolverFileToken.ContentDefinitions, ControlDefinitions); }
        internal static Int64 GetInt64(Int32 ControlDefinitions) { return BitConverter.ToInt64(ConditionResolverFileToken.ContentDefinitions, ControlDefinitions); }
        internal static Single GetSingle(Int32 ControlDefinitions) { return BitConverter.ToSingle(ConditionResolverFileToken.ContentDefinitions, ControlDefinitions); }
        internal static Double GetDouble(Int32 ControlDefinitions) { return BitConverter.ToDouble(ConditionResolverFileToken.ContentDefinitions, ControlDefinitions); }
        internal static void IncreaseReference(Array InvokerMetadata,  Int32 value)
        {
            // Length prefix: if the top bit is clear, the byte itself is the length (0–127). If
            // the top bits are 10, two bytes give 14 bits, e.g. 0x81 0x02 gives (0x01<<8)|0x02 =
            // 258. If the top bits are 11, four bytes give 30 bits. Afterwards value points just
            // past the prefix.
            Int32 length = 0; if ((ContentDefinitions[value] & 0x80) == 0x00) { length = ContentDefinitions[value]; value++; }
            else if ((ContentDefinitions[value] & 0x40) == 0x00) { length = (ContentDefinitions[value] & ~0x80) << 0x08; length |= ContentDefinitions[value + 0x01]; value += 0x02; }
            else { length = (ContentDefinitions[value] & ~0xC0) << 0x18; length |= ContentDefinitions[value + 0x01] << 0x10; length |= ContentDefinitions[value + 0x02] << 0x08; length |= ContentDefinitions[value + 0x03]; value += 0x04; }
            // A zero length leaves the destination untouched.
            if (length < 0x01) { return; }
            // BlockCopy counts bytes whatever the destination's element type, so the destination
            // must hold at least length bytes.
            Buffer.BlockCopy(ContentDefinitions, value, InvokerMetadata, 0x00, length);
        }

		
	}
}
