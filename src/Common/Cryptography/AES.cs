/*
 * Encrypts and decrypts text or bytes with the Rijndael cipher, using an AESConfig that fixes the
 * key source, IV handling, block size, mode and padding. Both directions get the key the same way:
 * PBKDF2 over Password and SALT, or the raw UTF-8 bytes of Password. Encryption and decryption
 * must therefore use matching settings. With RandomIV, encryption writes the generated IV in front
 * of the ciphertext and decryption reads it back from there; otherwise both sides use IVBytes. The
 * string methods wrap the byte methods with UTF-8 and Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common.Cryptography
{
    public static class AES
    {
        #region AESConfig

        public class AESConfig
        {
            public AESConfig()
            {
                // A new config starts with the second preset, and Password is still unset.
                UseConfig2();
            }

            public bool UseRfc2898 = true;
            public bool RandomIV;
            private string iv;
            private string salt;
            public string Password;

            /// <summary>
            /// Setting IV also refreshes IVBytes; when RandomIV is false, its UTF-8 byte count must
            /// equal BlockSize / 8, e.g. 16 bytes for a 128-bit block.
            /// </summary>
            public string IV
            {
                get
                {
                    return iv;
                }

                set
                {
                    iv = value;
                    _initVectorBytes = Encoding.UTF8.GetBytes(iv);
                }
            }

            public string SALT
            {
                get
                {
                    return salt;
                }

                set
                {
                    salt = value;
                    _saltBytes = Encoding.UTF8.GetBytes(salt);

                }
            }

            public int BlockSize;

            /// <summary>
            /// Number of key bytes requested from Rfc2898DeriveBytes; it is not read when
            /// UseRfc2898 is false.
            /// </summary>
            public int KeySizeInBytes;

            public CipherMode Mode;

            public PaddingMode Padding;

            private byte[] _saltBytes;

            private byte[] _initVectorBytes;

            public byte[] IVBytes
            {
                get
                {
                    return _initVectorBytes;
                }
            }

            public byte[] SALTBytes
            {
                get
                {
                    return _saltBytes;
                }
            }


            /// <summary>
            /// Uses the password's UTF-8 bytes directly as the key, so their count must be a key
            /// size the cipher accepts; IV and SALT are left as they were.
            /// </summary>
            public void UseConfig1(string key)
            {
                UseRfc2898 = false;
                RandomIV = true;
                Password = key;
                KeySizeInBytes = Password.Length;
                BlockSize = 256;
                Mode = CipherMode.OFB;
                Padding = PaddingMode.ISO10126;
            }

            public void UseConfig2()
            {
                UseRfc2898 = true;
                RandomIV = false;
                IV = "IV_PLACEHOLDER16";
                SALT = "SALT_PLACEHOLDER";
                BlockSize = 128;
                KeySizeInBytes = 32;
                Mode = CipherMode.OFB;
                Padding = PaddingMode.PKCS7;
            }
        }

        #endregion

        public static string Encrypt(string plainText, AESConfig config)
        {
            // The output is Base64 of the EncryptToBytes result, including the leading IV when
            // RandomIV is set.
            return Convert.ToBase64String(EncryptToBytes(plainText, config));
        }

        public static byte[] EncryptToBytes(string plainText, AESConfig config)
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return EncryptToBytes(plainTextBytes, config);
        }

        public static byte[] EncryptToBytes(byte[] plainTextBytes, AESConfig config)
        {
            //compute key
            byte[] keyBytes = config.UseRfc2898 ? new Rfc2898DeriveBytes(config.Password, config.SALTBytes).GetBytes(config.KeySizeInBytes) : Encoding.UTF8.GetBytes(config.Password);
            byte[] cipherTextBytes;

            using (RijndaelManaged symmetricKey = new RijndaelManaged())
            {
                symmetricKey.Mode = config.Mode;
                symmetricKey.BlockSize = config.BlockSize;
                symmetricKey.Key = keyBytes;
                symmetricKey.Padding = config.Padding;
                // The IV is set after BlockSize because changing the block size discards any
                // earlier IV.
                if (config.RandomIV)
                    symmetricKey.GenerateIV();
                else
                    symmetricKey.IV = config.IVBytes;

                using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor())
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // The IV goes straight into memoryStream before any plaintext passes
                        // through cryptoStream, so it lands at offset 0; e.g. with BlockSize 256
                        // the output starts with 32 IV bytes.
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            //Add random IV if it's not constant
                            if (config.RandomIV)
                                memoryStream.Write(symmetricKey.IV, 0, symmetricKey.IV.Length);

                            //Encrypt message
                            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                            // FlushFinalBlock pads and writes the last block; without it, ToArray
                            // would miss the final ciphertext bytes.
                            cryptoStream.FlushFinalBlock();
                            cipherTextBytes = memoryStream.ToArray();
                            return cipherTextBytes;
                        }
                    }
                }
            }
        }

        public static string Decrypt(string cipherText, AESConfig config)
        {
            // Spaces are turned back into '+', so Base64 text in which '+' became a space still
            // decodes.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText.Replace(' ', '+'));
            // TrimEnd(default(char)) removes trailing '\0' characters from the decoded text.
            return Decrypt(cipherTextBytes, config).TrimEnd(default(char));
        }

        public static string Decrypt(byte[] cipherTextBytes, AESConfig config)
        {
            // Decrypted output is never longer than the ciphertext, so a buffer of the
            // ciphertext's length always holds it.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];
            int decryptedByteCount = DecryptToBytes(cipherTextBytes, plainTextBytes, config);
            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }

        public static byte[] DecryptToBytes(byte[] cipherTextBytes, AESConfig config)
        {
            byte[] decryptedBytes = new byte[cipherTextBytes.Length];
            int decryptedByteCount = DecryptToBytes(cipherTextBytes, decryptedBytes, config);
            // Copies only the bytes actually decrypted and drops the unused tail of the larger
            // buffer.
            byte[] outBuffer = new byte[decryptedByteCount];
            Array.Copy(decryptedBytes, outBuffer, decryptedByteCount);
            return outBuffer;
        }

        public static int DecryptToBytes(byte[] cipherTextBytes, byte[] plainTextBytes, AESConfig config)
        {
            int keySizeInBytes = config.KeySizeInBytes;

            //compute key
            byte[] keyBytes = config.UseRfc2898 ? new Rfc2898DeriveBytes(config.Password, config.SALTBytes).GetBytes(keySizeInBytes) : Encoding.UTF8.GetBytes(config.Password);

            using (RijndaelManaged symmetricKey = new RijndaelManaged())
            {
                symmetricKey.Mode = config.Mode;
                symmetricKey.BlockSize = config.BlockSize;
                symmetricKey.Key = keyBytes;
                symmetricKey.Padding = config.Padding;

                // Here the IV getter returns a freshly generated IV of the block length, used only
                // for its size; the real IV is copied from the first bytes of the ciphertext.
                if (config.RandomIV)
                {
                    byte[] recoveredIV = new byte[symmetricKey.IV.Length];
                    Array.Copy(cipherTextBytes, recoveredIV, recoveredIV.Length);
                    symmetricKey.IV = recoveredIV;
                }
                else
                {
                    symmetricKey.IV = config.IVBytes;
                }

                using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor())
                {
                    using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            if (config.RandomIV)
                            {
                                // Moving the position past the IV before the first read makes the
                                // CryptoStream decrypt only the ciphertext that follows it.
                                memoryStream.Position = symmetricKey.IV.Length;
                            }

                            // Reads until the buffer is full or the stream ends, without throwing
                            // at the end; the buffer is at least as long as the plaintext, so all
                            // of it is read and the count is the plaintext length.
                            int decryptedByteCount = cryptoStream.ReadAtLeast(plainTextBytes, plainTextBytes.Length, false);
                            return decryptedByteCount;
                        }
                    }
                }
            }
        }
    }
}
