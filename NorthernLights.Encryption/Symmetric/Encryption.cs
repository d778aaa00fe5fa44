using System.Security.Cryptography;

namespace NorthernLights.Encryption.Symmetric
{
    /// <summary>
    /// AES, with the key and IV derived from the password and salt as Rfc2898DeriveBytes gives them
    /// (1000 iterations of HMAC-SHA1, the 32 key bytes first, then the 16 IV bytes).
    /// </summary>
    public static class Encryption
    {
        public static byte[] Encrypt(byte[] data, byte[] password, byte[] salt)
        {
            using (var aes = Create(password, salt))
                return aes.EncryptCbc(data, aes.IV);
        }

        public static byte[] Decrypt(byte[] data, byte[] password, byte[] salt)
        {
            using (var aes = Create(password, salt))
                return aes.DecryptCbc(data, aes.IV);
        }

        private static Aes Create(byte[] password, byte[] salt)
        {
            byte[] derived = Rfc2898DeriveBytes.Pbkdf2(password, salt, 1000, HashAlgorithmName.SHA1, 48);
            var aes = Aes.Create();
            aes.Key = derived[..32];
            aes.IV = derived[32..];
            return aes;
        }
    }
}
