/*
 * Decodes strings from a byte table loaded once from an embedded manifest resource. The resource
 * name comes from a Base64 literal decoded as UTF-8, and the stream is read through
 * ServerFileToken.IncreaseReference with 97L. IncreaseReference reads the same variable-length
 * prefix that ConditionResolverFileToken's array reader uses, treats it as a byte count and
 * decodes that many bytes as UTF-16 little-endian.
 */
using System;
using System.Management;
using System.Text;
using RoyalCommon.Server;
namespace DraroTec.ManagementEndpoint.Module.HyperV
{
	sealed class WindowSerializerFileToken
	{
        internal static readonly byte[] ContentDefinitions;
        static WindowSerializerFileToken()
		{
			if (ContentDefinitions == null) 
			{
				String generatedDocument = "Um95YWxTZXJ2ZXIuTWFuYWdlbWVudEVuZHBvaW50Lk1vZHVsZS5IeXBlclYk";
                Byte[] float2 = Convert.FromBase64String(generatedDocument);
				generatedDocument = System.Text.Encoding.UTF8.GetString(float2, 0, float2.Length);
				System.IO.Stream versionSplitter = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(generatedDocument);
                ContentDefinitions = ServerFileToken.IncreaseReference(97L, versionSplitter);
			}
		}

        internal static String IncreaseReference(Int32 ControlDefinitions)
		{
            Int32 value = 0;
            // A one-byte prefix such as 0x0A gives a length of 10. A first byte with top bits 10
            // or 11 starts a two- or four-byte big-endian length, with those marker bits masked
            // off.
            if ((ContentDefinitions[ControlDefinitions] & 0x80) == 0x00)
            { value = ContentDefinitions[ControlDefinitions]; ControlDefinitions++; }
            else if ((ContentDefinitions[ControlDefinitions] & 0x40) == 0x00)
            { value = (ContentDefinitions[ControlDefinitions] & ~0x80) << 0x08; value |= ContentDefinitions[ControlDefinitions + 0x01]; ControlDefinitions += 0x02; }
            else
            { value = (ContentDefinitions[ControlDefinitions] & ~0xC0) << 0x18; value |= ContentDefinitions[ControlDefinitions + 0x01] << 0x10; 
                value |= ContentDefinitions[ControlDefinitions + 0x02] << 0x08; value |= ContentDefinitions[ControlDefinitions + 0x03]; ControlDefinitions += 0x04; }
            // A zero length returns String.Empty without decoding.
            if (value < 0x01) { return String.Empty; }
            // value counts bytes, not characters, so a 10-byte entry yields 5 characters. It must
            // be even to decode cleanly.
            String modalDocument = Encoding.Unicode.GetString(ContentDefinitions, ControlDefinitions, value);
            // Interning makes repeated reads of the same entry return one shared instance.
            return String.Intern(modalDocument);
		}
	}
	
	
}
