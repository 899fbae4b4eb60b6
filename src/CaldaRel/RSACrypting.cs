/*
 * RSA helpers. They encrypt and decrypt with caller-supplied key parameters, sign strings as UTF-8
 * bytes with SHA-512 and return Base64, and check a Base64 signature against a string. Failures of
 * the encryption and decryption helpers come back as null rather than as exceptions.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace CaldaRel
{
    public class RSACrypting
    {
        public static byte[] RSAEncrypt(byte[] DataToEncrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {
            try
            {
                byte[] encryptedData;
                // A new provider is made on each call and loaded with the given parameters, so no
                // key state carries over between calls.
                using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider())
                {
                    try
                    {
                        RSA.ImportParameters(RSAKeyInfo);
                        encryptedData = RSA.Encrypt(DataToEncrypt, DoOAEPPadding);
                        return encryptedData;
                    }
                    finally
                    {
                        // Stops the imported key from being kept in the CSP key store once the
                        // provider is disposed.
                        RSA.PersistKeyInCsp = false;
                    }
                }
            }
            catch (CryptographicException)
            {
                // Only CryptographicException becomes null; other exception types pass through to
                // the caller.
                return null;
            }
        }

        public static byte[] RSADecrypt(byte[] DataToDecrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {
            try
            {
                byte[] decryptedData;
                using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider())
                {
                    try
                    {
                        RSA.ImportParameters(RSAKeyInfo);
                        decryptedData = RSA.Decrypt(DataToDecrypt, DoOAEPPadding);
                        return decryptedData;
                    }
                    catch
                    {
                        // Unlike RSAEncrypt, any exception during import or decryption gives null.
                        return null;
                    }
                    finally
                    {
                        RSA.PersistKeyInCsp = false;
                    }
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }


        /// <summary>
        /// Mapped to an OID through CryptoConfig for both signing and verification, so both sides
        /// must use the same hash.
        /// </summary>
        public const string SHAalgorithm = "SHA512";

        public static string SignData(string message, RSACryptoServiceProvider rsa)
        {
            byte[] signData;
            byte[] messageBytes = (new UTF8Encoding()).GetBytes(message);
            try
            {
                signData = rsa.SignData(messageBytes, CryptoConfig.MapNameToOID(SHAalgorithm));
            }
            catch (CryptographicException e)
            {
                // On failure the message goes to the console and the method returns null instead
                // of a signature.
                Console.WriteLine(e.Message);
                return null;
            }
            finally
            {
                rsa.PersistKeyInCsp = false;
            }
            return Convert.ToBase64String(signData);
        }

        public static bool VerifySignature(RSACryptoServiceProvider rsa, string signedData, string base64signature)
        {
            SHA512Managed sha512 = new SHA512Managed();
            byte[] hash;
            byte[] messageBytes = (new UTF8Encoding()).GetBytes(signedData);
            // An invalid Base64 signature throws FormatException here and is not caught.
            byte[] signData = Convert.FromBase64String(base64signature);

            bool bTest0 = rsa.VerifyData(messageBytes, CryptoConfig.MapNameToOID(SHAalgorithm), signData);
            hash = sha512.ComputeHash(messageBytes);

            // The returned result checks the signature against a SHA-512 hash computed above from
            // the UTF-8 bytes of the message.
            return rsa.VerifyHash(hash, CryptoConfig.MapNameToOID(SHAalgorithm), signData);
        }
    }
}
