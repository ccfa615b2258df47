/*
 * Loads a compressed resource blob once, in the static constructor, and serves strings from it by
 * byte offset. Each entry is a length prefix of one, two or four bytes, chosen by the top bits of
 * its first byte, followed by that many bytes of UTF-16 text, returned interned.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;


namespace Instances
{
	internal sealed class EmbeddedStringReader
	{
		internal static readonly byte[] blobData;

		static EmbeddedStringReader()
		{
			if (blobData == null)
			{
				string resourceName = "QWNjb3VudEluZm9MaWJyYXJ5JA==";
				byte[] nameBytes = Convert.FromBase64String(resourceName);
				resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
				Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
				blobData = StreamDecompressor.Decompress(97L, stream);
			}
		}

		internal static string ReadString(int offset)
		{
			int length;
			// For example, a first byte of 0x81 followed by 0x02 gives a length of 0x0102 = 258
			// bytes, with the text starting two bytes on.
			if ((blobData[offset] & 0x80) == 0)
			{
				length = blobData[offset];
				offset++;
			}
			else if ((blobData[offset] & 0x40) == 0)
			{
				length = (blobData[offset] & 0x7F) << 8;
				length |= blobData[offset + 1];
				offset += 2;
			}
			else
			{
				length = (blobData[offset] & 0x3F) << 24;
				length |= blobData[offset + 1] << 16;
				length |= blobData[offset + 2] << 8;
				length |= blobData[offset + 3];
				offset += 4;
			}

			if (length < 1)
			{
				return string.Empty;
			}

			string text = Encoding.Unicode.GetString(blobData, offset, length);
			return string.Intern(text);
		}
	}
}
