// Stand-ins for the updater's hidden string and number tables: they decode nothing. ReadString(n)
// returns n as invariant decimal text, ReadInt32(n) and ReadDouble(n) return n.
using System.Globalization;

namespace App.Instances
{
	internal static class ResourceStringTable
	{
		internal static string ReadString(int id)
		{
			return id.ToString(CultureInfo.InvariantCulture);
		}
	}

	internal static class ResourceBlob
	{
		internal static int ReadInt32(int id)
		{
			return id;
		}

		internal static double ReadDouble(int id)
		{
			return id;
		}
	}
}
