/*
 * Encrypts strings to hexadecimal text and back, using one Rijndael key and IV fixed at
 * construction. Encrypt turns the UTF-8 bytes into ciphertext and then into uppercase hex through
 * GetString. Decrypt runs the hex through GetBytes and the decryptor, then decodes UTF-8. It
 * therefore reverses only output made with the same key and IV.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace BLL
{
    public class RijndaelHelper : IDisposable
    {
        Rijndael rijndael;
        UTF8Encoding encoding;

        /// <summary>
        /// Rijndael.Create defaults to 128-bit blocks, CBC mode and PKCS7 padding. The key and
        /// vector must have lengths this algorithm accepts, or the setters throw.
        /// </summary>
        public RijndaelHelper(byte[] key, byte[] vector)
        {
            encoding = new UTF8Encoding();
            rijndael = Rijndael.Create();
            rijndael.Key = key;
            rijndael.IV = vector;
        }

        /// <summary>
        /// Parses two hex digits per byte; for example, "0AFF" gives {10, 255}. The string must
        /// have an even length.
        /// </summary>
        private static byte[] GetBytes(string str)
        {
            int length = str.Length;
            byte[] bytes = new byte[length / 2];
            for (int i = 0; i < length; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(str.Substring(i, 2), 16);
            }
            return bytes;
        }

        private static string GetString(byte[] bytes)
        {
            // BitConverter writes "0A-FF", and removing the dashes gives "0AFF", the form GetBytes
            // reads.
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        public string Encrypt(string valueToEncrypt)
        {
            byte[] valueBytes = encoding.GetBytes(valueToEncrypt);

            using (ICryptoTransform encryptor = rijndael.CreateEncryptor())
            {
                using (MemoryStream msDecrypt = new MemoryStream())
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, encryptor, CryptoStreamMode.Write))
                    {

                        csDecrypt.Write(valueBytes, 0, valueBytes.Length);
                        // FlushFinalBlock writes the padded last block before the stream is read.
                        // With 16-byte blocks, a 5-byte input yields 16 bytes, which is 32 hex
                        // characters.
                        csDecrypt.FlushFinalBlock();
                        msDecrypt.Position = 0;                        
                        byte[] result = new byte[msDecrypt.Length];
                        msDecrypt.Read(result, 0, result.Length);
                        return GetString(result);
                    }
                }
            }
        }

        public string Decrypt(string strin)
        {
            byte[] valueBytes = GetBytes(strin);
            using (ICryptoTransform decryptor = rijndael.CreateDecryptor())
            {
                using (MemoryStream msDecrypt = new MemoryStream())
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
                    {
                        csDecrypt.Write(valueBytes, 0, valueBytes.Length);
                        csDecrypt.FlushFinalBlock();

                        msDecrypt.Position = 0;
                        byte[] result = new byte[msDecrypt.Length];
                        msDecrypt.Read(result, 0, result.Length);
                        // The decryptor strips the padding, so result holds only the original
                        // UTF-8 bytes.
                        return encoding.GetString(result);
                    }
                }
            }
        }

        public void Dispose()
        {
            if (rijndael != null)
                rijndael.Dispose();
        }
    }
}//EON
