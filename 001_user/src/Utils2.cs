using System;
using System.Security.Cryptography;

namespace user
{
    public static class Utils2
    {
        /// <summary>
        /// A random one-time token (activation, password change), hex of 20 random bytes.
        /// </summary>
        public static string GenerateToken()
        {
            byte[] b = new byte[20];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(b);
            return BitConverter.ToString(b).Replace("-", "");
        }
    }
}
