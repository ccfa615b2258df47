// Stand-in for the reader of the Logger's hidden number table: it decodes nothing. ReadInt32(n)
// returns n and ReadDouble(n) returns n.
namespace Resources
{
	internal static class EmbeddedResourceReader
	{
		internal static int ReadInt32(int offset)
		{
			return offset;
		}

		internal static double ReadDouble(int offset)
		{
			return offset;
		}
	}
}
