using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SolnelorEyeLoginSDK
{
    public static class SolnelorEyeLogin
    {
        /// <summary>
        /// The MD5 hash of the text's UTF-8 bytes as lower-case hex: the form in which the staff
        /// login sends a password.
        /// </summary>
        public static string Md5Encode(string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
