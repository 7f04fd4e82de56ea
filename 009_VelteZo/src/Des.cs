/*
 * Encrypts a string into Base64 text with DES and turns such text back into the string, using one
 * static byte array as both key and IV. Encrypt writes the text through a CryptoStream into a
 * MemoryStream and Base64-encodes the result. Decrypt reads the decoded bytes back through a
 * decrypting CryptoStream.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace VelteZo
{
    public class Des
    {
        /// <summary>
        /// DES takes exactly 8 bytes for its key and IV, so this string must stay 8 ASCII
        /// characters or creating the encryptor or decryptor throws.
        /// </summary>
        private static byte[] bytes = Encoding.ASCII.GetBytes("CHANGEME");

        public static string Encrypt(string originalString)
        {
            // Empty input is rejected as well as null.
            if (String.IsNullOrEmpty(originalString))
            {
                throw new ArgumentNullException
                       ("The string which needs to be encrypted can not be null.");
            }
            string outStr = null;
            using (DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider())
            using (MemoryStream memoryStream = new MemoryStream())
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateEncryptor(bytes, bytes), CryptoStreamMode.Write))
            using (StreamWriter writer = new StreamWriter(cryptoStream))
            {
                writer.Write(originalString);
                writer.Flush();
                // Writes the final padded block into memoryStream; without it the last block would
                // be missing when Length is read below.
                cryptoStream.FlushFinalBlock();
                writer.Flush();
                // GetBuffer returns the whole internal buffer, which can be longer than the data,
                // so only the first Length bytes are encoded.
                outStr = Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
            }
            return outStr;
        }

        public static string Decrypt(string cryptedString)
        {
            if (String.IsNullOrEmpty(cryptedString))
            {
                throw new ArgumentNullException
                   ("The string which needs to be decrypted can not be null.");
            }
            using (DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider())
            using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cryptedString)))
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateDecryptor(bytes, bytes), CryptoStreamMode.Read))
            using (StreamReader reader = new StreamReader(cryptoStream))
            {
                // Text that is not valid Base64 already throws when the stream is built, and bytes
                // that do not decrypt with this key and padding throw here.
                return reader.ReadToEnd();
            }
        }
    }
}
