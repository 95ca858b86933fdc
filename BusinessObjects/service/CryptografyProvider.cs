using System.Security.Cryptography;
using System.Text;

namespace BusinessObjects.service
{
    public static class CryptografyProvider
    {
        /// <summary>O MD5 do texto (UTF-8) em hexadecimal minúsculo, como as senhas dos usuários são guardadas.</summary>
        public static string asMD5(string texto)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(texto));
                var hex = new StringBuilder();
                foreach (var b in hash)
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
