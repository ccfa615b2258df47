using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Updater
{
	/// <summary>
	/// Extension methods for file info.
	/// </summary>
	public static class FileInfoExtensions
	{
		/// <summary>
		/// Computes the hash string of a file.
		/// </summary>
		/// <param name="fi"></param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Security.Cryptography", "CA5351:DoNotUseBrokenCryptographicAlgorithms", Justification = "Bad relationship with the update server uses MD5.")]
		public static string MD5Hash(this FileInfo fi)
		{
			using (var md5 = new MD5CryptoServiceProvider())
			using (var stream = File.OpenRead(fi.FullName))
			{
				// Hyphen-separated uppercase hex pairs, 47 characters for the 16-byte digest. Any
				// compared hash must use the same format.
				return BitConverter.ToString(md5.ComputeHash(stream));
			}
		}
	}
}
