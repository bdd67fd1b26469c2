/*
 * Decodes strings from a second byte table by offset; callers in this namespace pass fixed offsets
 * to get names and messages. The table is loaded once in the static constructor the same way as in
 * ConditionResolverFileToken, from a different embedded resource, through
 * ServerFileToken.IncreaseReference with the number 97.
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
				String resourceName = "Um95YWxTZXJ2ZXIuTWFuYWdlbWVudEVuZHBvaW50Lk1vZHVsZS5IeXBlclYk";
                Byte[] nameBytes = Convert.FromBase64String(resourceName);
				resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
				System.IO.Stream resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                ContentDefinitions = ServerFileToken.IncreaseReference(97L, resourceStream);
			}
		}

        /// <summary>
        /// The length prefix is read with the same one-, two- or four-byte scheme as
        /// ConditionResolverFileToken's array reader. The length counts bytes, not characters, and
        /// a zero length returns String.Empty.
        /// </summary>
        internal static String IncreaseReference(Int32 offset)
		{
            Int32 length = 0;
            if ((ContentDefinitions[offset] & 0x80) == 0x00)
            { length = ContentDefinitions[offset]; offset++; }
            else if ((ContentDefinitions[offset] & 0x40) == 0x00)
            { length = (ContentDefinitions[offset] & ~0x80) << 0x08; length |= ContentDefinitions[offset + 0x01]; offset += 0x02; }
            else
            { length = (ContentDefinitions[offset] & ~0xC0) << 0x18; length |= ContentDefinitions[offset + 0x01] << 0x10; 
                length |= ContentDefinitions[offset + 0x02] << 0x08; length |= ContentDefinitions[offset + 0x03]; offset += 0x04; }
            if (length < 0x01) { return String.Empty; }
            // Encoding.Unicode decodes UTF-16 little-endian, two bytes per ordinary character, so
            // a length of 10 gives a five-character string.
            String text = Encoding.Unicode.GetString(ContentDefinitions, offset, length);
            // Interning means that every read of the same text yields one shared instance instead
            // of a new string each time.
            return String.Intern(text);
		}
	}
	
	
}
