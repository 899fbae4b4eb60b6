/*
 * Encrypts and decrypts strings with TripleDES, using the MD5 hash of CryptKey as the key and a
 * fresh random 8-byte IV for every encryption. The IV is carried inside the output as an
 * 11-character Base64 prefix, and Decrypt reads it back from there. Both methods overwrite the
 * shared Vector field.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CaldaRel
{
	public class TripleDESCrypting
	{
		/// <summary>
		/// 8 bytes, the TripleDES block size. Encrypt replaces it with a new value, so a vector
		/// passed to the constructor is never used for encryption.
		/// </summary>
		public byte[] Vector = ComputeVector();

		public string CryptKey = "CRYPT_KEY_PLACEHOLDER";

		/// <summary>
		/// constructor
		/// </summary>
		public TripleDESCrypting() { }

		/// <summary>
		/// constructor with custom crypt key
		/// </summary>
		/// <param name="sCryptKey">custom key</param>
		public TripleDESCrypting(string sCryptKey)
		{
			this.CryptKey = sCryptKey;
		}

		/// <summary>
		/// constructor with custom crypt key and vector
		/// </summary>
		/// <param name="sCryptKey">custom key</param>
		/// <param name="lbtVector">custom vector, replaced by a new one at each encryption</param>
		public TripleDESCrypting(string sCryptKey, byte[] lbtVector)
		{
			this.CryptKey = sCryptKey;
			this.Vector = lbtVector;
		}

		/// <summary>
		/// decrypt a string
		/// </summary>
		/// <param name="stringToDecrypt">string, which wait for decrypting</param>
		/// <returns></returns>
		public string Decrypt(string stringToDecrypt)
		{
			// Expects the format Encrypt produces. The first 11 characters plus "=" decode to the
			// 8-byte IV, and the rest is the Base64 ciphertext. Input shorter than 11 characters
			// makes Substring throw, and a wrong key or altered text normally fails in
			// TransformFinalBlock.
			byte[] inputByteArray;
			TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
			MD5CryptoServiceProvider hashMD5 = new MD5CryptoServiceProvider();

			try
			{
				// get original vector
				this.Vector = Convert.FromBase64String(stringToDecrypt.Substring(0, 11) + "=");

				// get original string
				inputByteArray = Convert.FromBase64String(stringToDecrypt.Substring(11));

				// complute the security key
				tdes.Key = hashMD5.ComputeHash(UTF8Encoding.UTF8.GetBytes(this.CryptKey));
				tdes.IV = this.Vector;

				return UTF8Encoding.UTF8.GetString(tdes.CreateDecryptor().TransformFinalBlock(inputByteArray, 0, inputByteArray.Length));
			}
			catch (Exception exc)
			{
				throw exc;
			}
			finally
			{
				tdes.Clear();
				hashMD5.Clear();

				tdes = null;
				hashMD5 = null;
			}
		}
 
		/// <summary>
		/// encrypt a string
		/// </summary>
		/// <param name="stringToEncrypt">string, which wait for encrypting</param>
		/// <returns></returns>
		public string Encrypt(string stringToEncrypt)
		{
			// MD5 yields 16 bytes, which TripleDES accepts as a two-part key; the provider's
			// defaults are CBC mode with PKCS7 padding.
			TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
			MD5CryptoServiceProvider hashMD5 = new MD5CryptoServiceProvider();

			try
			{
				byte[] inputByteArray = UTF8Encoding.UTF8.GetBytes(stringToEncrypt);

				// complute the security key
				tdes.Key = hashMD5.ComputeHash(UTF8Encoding.UTF8.GetBytes(this.CryptKey));
				// a new vector for each string, so equal strings do not give equal results
				this.Vector = ComputeVector();
				tdes.IV = this.Vector;

				string result = Convert.ToBase64String(tdes.CreateEncryptor().TransformFinalBlock(inputByteArray, 0, inputByteArray.Length));
				// 8 bytes encode to 12 Base64 characters ending in a single "=", since 8 = 2·3 +
				// 2. Dropping that character gives the 11-character prefix Decrypt splits off.
				string vectorText = Convert.ToBase64String(this.Vector);

				// link this.Vector with result
				return vectorText.Substring(0, vectorText.Length - 1) + result;
			}
			catch (System.Security.Cryptography.CryptographicException CryptEx)
			{
				throw CryptEx;
			}
			catch (System.FormatException FormatEx)
			{
				throw FormatEx;
			}
			catch (Exception exc)
			{
				throw exc;
			}
			finally
			{
				// Runs on success and failure alike, releasing the provider's key material.
				tdes.Clear();
				hashMD5.Clear();

				tdes = null;
				hashMD5 = null;
			}
		}

		/// <summary>
		/// compute the vector with random number
		/// </summary>
		/// <param name="random">random number</param>
		/// <returns>a byte array</returns>
		public static byte[] ComputeVector(Random random)
		{
			// Fills 8 bytes from the supplied Random. The parameterless overload, which Encrypt
			// calls, uses RandomNumberGenerator instead.
			byte[] randomNumber = new byte[8];
			random.NextBytes(randomNumber);

			return randomNumber;
		}

		/// <summary>
		/// compute the vector with random number
		/// </summary>
		/// <returns>a byte array</returns>
		public static byte[] ComputeVector()
		{
			byte[] randomNumber = new byte[8];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(randomNumber);
			}

			return randomNumber;
		}
	}
}
