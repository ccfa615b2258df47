// Stand-in for the reader of the Logger's hidden string table: it decodes nothing. ReadString(n)
// returns n as invariant decimal text.
using System.Globalization;

namespace Resources
{
	internal static class EmbeddedStringReader
	{
		internal static string ReadString(int offset)
		{
			return offset.ToString(CultureInfo.InvariantCulture);
		}
	}
}
