/*
 * Describes a field whose text is protected by layered symmetric encryption and provides the
 * matching decryption. DataSafeAttribute stores either the keys or the name of a password
 * function, one algorithm type per key, and text-area sizing. DataSafeFunction.Decrypt undoes the
 * layers when given the same keys and types.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;


namespace BelteMex.PropertyDrawerLib
{
    public class DataSafeAttribute : PropertyAttribute
    {
        string[] keys;
        Type[] cryptos;

        public bool SingleLine;

        public int MinLineCount = 1;

        public int LineCount = 10;

        public DataSafeAttribute(string[] keys, Type[] cryptos)
        {
            this.keys = keys;
            this.cryptos = cryptos;
        }

        /// <summary>
        /// Keys stay null here; PasswordFunction names a function instead of fixed keys.
        /// </summary>
        public DataSafeAttribute(string passwordFunc, Type[] cryptos)
        {
            this.keys = null;
            this.cryptos = cryptos;
            PasswordFunction = passwordFunc;
        }

        public DataSafeAttribute(int lineCount, string[] keys, Type[] cryptos)
        {
            this.LineCount = lineCount;
            this.keys = keys;
            this.cryptos = cryptos;
        }
        public string[] Keys { get { return keys; } }

        public Type[] Cryptos { get { return cryptos; } }

        public string EnableFunction { get; set; }

        public string PasswordFunction { get; set; }
    }

    public static class DataSafeFunction
    {
        /// <summary>
        /// Base64-decodes the input and removes layers from the last key to the first, each output
        /// feeding the next step, so the keys[0] layer comes off last. Entries with a null key or
        /// type are skipped, as are types that do not construct a SymmetricAlgorithm, and cryptos
        /// needs at least as many entries as keys. With useHashing each key becomes its 16-byte MD5
        /// digest; otherwise its raw UTF-8 bytes are used, which must be a legal key size or the
        /// Key setter throws. Each layer uses ECB with PKCS7 padding, and the final bytes are read
        /// as UTF-8.
        /// </summary>
        public static string Decrypt(string cipherString, string[] keys, Type[] cryptos, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);
            byte[] resultArray = toEncryptArray;
            for (int i = keys.Length - 1; i >= 0; i--)
            {
                var key = keys[i];
                var crypto = cryptos[i];
                if (key == null || crypto == null)
                {
                    continue;
                }
                if (useHashing)
                {
                    MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                    keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                    hashmd5.Clear();
                }
                else
                {
                    keyArray = UTF8Encoding.UTF8.GetBytes(key);
                }

                var cryp = crypto.GetConstructor(Type.EmptyTypes).Invoke(null) as SymmetricAlgorithm;
                if (cryp != null)
                {
                    cryp.Key = keyArray;
                    cryp.Mode = CipherMode.ECB;
                    cryp.Padding = PaddingMode.PKCS7;

                    ICryptoTransform cTransform = cryp.CreateDecryptor();
                    resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

                    cryp.Clear();
                    toEncryptArray = resultArray;
                }
            }
            return UTF8Encoding.UTF8.GetString(resultArray);
        }
    }

}
