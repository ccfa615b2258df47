// Stand-in for the decompressor of the library's hidden string table: it decodes nothing. It
// returns the stream's bytes unchanged, and an empty array when there is no stream.
using System.IO;


namespace Instances
{
	internal static class StreamDecompressor
	{
		internal static byte[] Decompress(long key, Stream stream)
		{
			if (stream == null)
			{
				return new byte[0];
			}

			using (var bytes = new MemoryStream())
			{
				stream.CopyTo(bytes);
				return bytes.ToArray();
			}
		}
	}
}
