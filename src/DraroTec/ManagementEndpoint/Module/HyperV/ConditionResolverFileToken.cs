/*
 * Serves typed values from a byte table that is loaded once from an embedded assembly resource and
 * then read at offsets chosen by the caller. The static constructor resolves the resource name and
 * opens the manifest stream. It passes that stream, with the number 97, to
 * ServerFileToken.IncreaseReference, and the array it returns becomes the table. Every reader
 * indexes that array, so each offset, plus the width read there, must fall inside its length.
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
        internal static readonly byte[] ContentDefinitions;
        static ConditionResolverFileToken()
		{
			if (ContentDefinitions == null) 
			{
				String resourceName = "Um95YWxTZXJ2ZXIuTWFuYWdlbWVudEVuZHBvaW50Lk1vZHVsZS5IeXBlclYl";
				Byte[] nameBytes = Convert.FromBase64String(resourceName);
				resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
				System.IO.Stream resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                ContentDefinitions = ServerFileToken.IncreaseReference(97L, resourceStream);
			}
		}

        /// <summary>
        /// BitConverter reads these fixed-width values in the machine's byte order; callers use the
        /// Int32 reader both for constants and, by comparing with zero, as flags.
        /// </summary>
        internal static Int32 IncreaseReference(Int32 offset) { return BitConverter.ToInt32(ConditionResolverFileToken.ContentDefinitions, offset); }
        internal static Int64 GetInt64(Int32 offset) { return BitConverter.ToInt64(ConditionResolverFileToken.ContentDefinitions, offset); }
        internal static Single GetSingle(Int32 offset) { return BitConverter.ToSingle(ConditionResolverFileToken.ContentDefinitions, offset); }
        internal static Double GetDouble(Int32 offset) { return BitConverter.ToDouble(ConditionResolverFileToken.ContentDefinitions, offset); }
        internal static void IncreaseReference(Array destination,  Int32 offset)
        {
            // The length prefix takes one, two or four bytes. A lead byte below 0x80 is the length
            // itself. A 10xxxxxx lead byte gives its low bits shifted left by 8, joined with the
            // next byte, so 0x81 0x02 yields 258. A 11xxxxxx lead byte gives its low six bits
            // followed by three more bytes.
            Int32 length = 0; if ((ContentDefinitions[offset] & 0x80) == 0x00) { length = ContentDefinitions[offset]; offset++; }
            else if ((ContentDefinitions[offset] & 0x40) == 0x00) { length = (ContentDefinitions[offset] & ~0x80) << 0x08; length |= ContentDefinitions[offset + 0x01]; offset += 0x02; }
            else { length = (ContentDefinitions[offset] & ~0xC0) << 0x18; length |= ContentDefinitions[offset + 0x01] << 0x10; length |= ContentDefinitions[offset + 0x02] << 0x08; length |= ContentDefinitions[offset + 0x03]; offset += 0x04; }
            // A zero length leaves destination untouched.
            if (length < 0x01) { return; }
            // Otherwise, length bytes after the prefix are copied to the start of destination,
            // which must be at least that many bytes long.
            Buffer.BlockCopy(ContentDefinitions, offset, destination, 0x00, length);
        }

		
	}
}
