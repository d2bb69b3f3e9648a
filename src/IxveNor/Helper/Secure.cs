using System;
using System.Security.Cryptography;
using System.Text;

namespace IxveNor.Helper
{
    /// <summary>
    /// Reversible encryption: AES in CBC mode with a key derived from the pass phrase and salt
    /// (PBKDF2 with the named hash and iteration count) and the 16-character init vector.
    /// </summary>
    public static class Secure
    {
        public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            using Aes aes = Create(passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
            byte[] plain = Encoding.UTF8.GetBytes(plainText ?? "");
            return Convert.ToBase64String(aes.EncryptCbc(plain, aes.IV));
        }

        public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            using Aes aes = Create(passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
            byte[] plain = aes.DecryptCbc(Convert.FromBase64String(cipherText), aes.IV);
            return Encoding.UTF8.GetString(plain);
        }

        private static Aes Create(string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            Aes aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(passPhrase), Encoding.UTF8.GetBytes(saltValue),
                passwordIterations, new HashAlgorithmName(hashAlgorithm), keySize / 8);
            aes.IV = Encoding.ASCII.GetBytes(initVector);
            return aes;
        }
    }
}
