/*
 * Each call builds a fresh Aes from Key and IV through CreateAlgorithm, takes an encryptor or
 * decryptor from it and runs the bytes through Transform. Nothing is cached, so Key and IV must be
 * set first and must be the same pair in both directions.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Quavarel.Cryptography
{
    /// <summary>
    /// Symmetric encryption of text with Rijndael (AES, CBC, PKCS7): UTF-8 text in, base 64 out.
    /// </summary>
    public class KoRijndael : IEncryptor, IDecryptor
    {
        #region Properties
        public byte[] Key { get; set; }
        public byte[] IV { get; set; }
        #endregion

        #region Public Methods
        public string Encrypt(string source)
        {
            using (Aes aes = CreateAlgorithm())
            using (ICryptoTransform transform = aes.CreateEncryptor())
            {
                // A null source counts as empty, which still pads to one 16-byte block and gives
                // 24 base64 characters.
                byte[] plain = Encoding.UTF8.GetBytes(source ?? string.Empty);
                return Convert.ToBase64String(Transform(transform, plain));
            }
        }

        public string Decrypt(string source)
        {
            using (Aes aes = CreateAlgorithm())
            using (ICryptoTransform transform = aes.CreateDecryptor())
            {
                byte[] cipher = Convert.FromBase64String(source ?? string.Empty);
                return Encoding.UTF8.GetString(Transform(transform, cipher));
            }
        }
        #endregion

        #region Protected Methods
        protected Aes CreateAlgorithm()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            // The Aes setters reject a null key or IV and sizes they can't use: the key must be
            // 16, 24 or 32 bytes, the IV 16.
            aes.Key = Key;
            aes.IV = IV;
            return aes;
        }

        protected static byte[] Transform(ICryptoTransform transform, byte[] input)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (CryptoStream stream = new CryptoStream(output, transform, CryptoStreamMode.Write))
                {
                    stream.Write(input, 0, input.Length);
                }
                // The output is read only after the CryptoStream is disposed, which writes the
                // final padded block; ToArray still works on the closed MemoryStream.
                return output.ToArray();
            }
        }
        #endregion
    }
}
