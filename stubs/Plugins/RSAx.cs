// Stand-in for the RSAx plug-in (not the real one): a small textbook RSA on BigInteger that opens one block with the public key.
using System;
using System.Numerics;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace RSAExtensions.ArpanTECH
{
	public class RSAx
	{
		readonly BigInteger modulus, exponent;
		readonly int keyBytes;

		// When true, PKCS#1 v1.5 unpadding also accepts block type 1 (00 01 ..., what a private-key encryption makes),
		// not only block type 2.
		public bool Ignor_PKCS_V1_5_BYTE1_ONE_IS_VALID;

		// keyXml: <RSAKeyValue><Modulus>base64</Modulus><Exponent>base64</Exponent>...</RSAKeyValue>
		public RSAx(string keyXml, int keySize)
		{
			modulus = Field(keyXml, "Modulus");
			exponent = Field(keyXml, "Exponent");
			keyBytes = (keySize + 7) / 8;
		}

		static BigInteger Field(string xml, string name)
		{
			Match m = Regex.Match(xml, "<" + name + ">\\s*([^<]*?)\\s*</" + name + ">");
			if (!m.Success)
				throw new CryptographicException("RSA key has no " + name);
			return new BigInteger(Convert.FromBase64String(m.Groups[1].Value), true, true);
		}

		// Only the public-key, no-OAEP form is here: data is one block, m = c^e mod n, then PKCS#1 v1.5 unpadding.
		public byte[] Decrypt(byte[] data, bool usePrivate, bool fOAEP)
		{
			if (usePrivate || fOAEP)
				throw new NotSupportedException("only public-key PKCS#1 v1.5 decryption is available");
			BigInteger c = new BigInteger(data, true, true);
			if (data.Length > keyBytes || c >= modulus)
				throw new CryptographicException("data is larger than the key");
			byte[] m = BigInteger.ModPow(c, exponent, modulus).ToByteArray(true, true);
			if (m.Length > keyBytes)
				throw new CryptographicException("key size does not match the modulus");
			byte[] em = new byte[keyBytes];
			Array.Copy(m, 0, em, keyBytes - m.Length, m.Length);
			if (em[0] != 0 || !(em[1] == 2 || (em[1] == 1 && Ignor_PKCS_V1_5_BYTE1_ONE_IS_VALID)))
				throw new CryptographicException("bad PKCS#1 v1.5 padding");
			int sep = Array.IndexOf(em, (byte)0, 2);
			if (sep < 10)
				throw new CryptographicException("bad PKCS#1 v1.5 padding");
			byte[] result = new byte[keyBytes - sep - 1];
			Array.Copy(em, sep + 1, result, 0, result.Length);
			return result;
		}
	}
}
