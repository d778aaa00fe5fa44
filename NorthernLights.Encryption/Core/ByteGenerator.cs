using System.Security.Cryptography;

namespace NorthernLights.Encryption.Core
{
    public static class ByteGenerator
    {
        /// <summary>
        /// Gives n cryptographically random bytes.
        /// </summary>
        public static byte[] Generate(int n)
        {
            return RandomNumberGenerator.GetBytes(n);
        }
    }
}
