using System;
using System.Security.Cryptography;
using System.Text;

namespace IxveNor.Helper
{
    public static class Helpers
    {
        /// <summary>
        /// A random salt: length random bytes, as Base64 text.
        /// </summary>
        public static string GenerateSalt(int length)
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(length));
        }

        /// <summary>
        /// One-way salted hash (SHA-256 over salt then password), as Base64 text. The same password
        /// and salt always give the same value, so a sign-in can compare it with the stored one.
        /// </summary>
        public static string EncodePassword(string password, string salt)
        {
            byte[] data = Encoding.UTF8.GetBytes((salt ?? "") + (password ?? ""));
            return Convert.ToBase64String(SHA256.HashData(data));
        }
    }
}
