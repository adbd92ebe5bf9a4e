/*
 * Encrypts and decrypts UTF-8 text with Triple DES. The provider is built once in the constructor
 * from the first 24 characters of the trimmed key string and the first 8 of the trimmed IV string.
 * Encrypt and Decrypt work on raw bytes, and the Base64 pair wraps them so ciphertext can be kept
 * as text. Every call uses the same key and IV, so equal plaintexts give equal ciphertexts.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace SonicStudio3
{
    public class Crypto
    {
        //we need a triple des crypto provider for encryption and decryption
        private TripleDESCryptoServiceProvider _cryptoProvider;

        public Crypto(string encryptionKey, string encryptionInitVector)
        {
            // Convert encryption key and initialization vector to byte
            byte[] encryptionKeyBytes    = Encoding.UTF8.GetBytes(encryptionKey.Trim().Substring(0, 24));
            // Substring throws ArgumentOutOfRangeException when the trimmed key has fewer than 24
            // characters or the trimmed IV fewer than 8.
            byte[] encryptionInitvectorBytes = Encoding.UTF8.GetBytes(encryptionInitVector.Trim().Substring(0, 8));
            //initialize our triple des crypto provider with the 192 bit key as well as the 64 bit IV
            InitCryptoProvider(encryptionKeyBytes, encryptionInitvectorBytes);
        }

        private void InitCryptoProvider(byte[] encryptionKey, byte[] encryptionInitvectorBytes)
        {
            _cryptoProvider = new TripleDESCryptoServiceProvider();
            _cryptoProvider.Key = encryptionKey;
            _cryptoProvider.IV  = encryptionInitvectorBytes;
        }

        public byte[] Encrypt(string raw)
        {
            if (_cryptoProvider == null)
                return null;

            if (raw == null)
                return null;

            byte[] rawBytes = System.Text.UTF8Encoding.UTF8.GetBytes(raw);
            // A new encryptor is created per call, so no transform state carries over;
            // TransformFinalBlock pads and emits the last block.
            return _cryptoProvider.CreateEncryptor().TransformFinalBlock(rawBytes, 0, rawBytes.Length);
        }

        public string Decrypt(byte[] encrypted)
        {
            if (_cryptoProvider == null)
                return null;

            // Empty input gives null rather than an empty string. A different key or IV, or
            // damaged data, makes TransformFinalBlock throw CryptographicException.
            if (encrypted == null || encrypted.Length == 0)
                return null;

            byte[] decrypted_raw = _cryptoProvider.CreateDecryptor().TransformFinalBlock(encrypted, 0, encrypted.Length);
            return System.Text.UTF8Encoding.UTF8.GetString(decrypted_raw);
        }

        public string EncryptBase64(string raw)
        {
            byte[] encrypted = Encrypt(raw);

            if (encrypted == null)
                return null;

            return Convert.ToBase64String(encrypted);
        }

        public string DecryptBase64(string encryptedB64)
        {
            if (encryptedB64 == null)
                return null;

            // Text that is not valid Base64 makes FromBase64String throw FormatException.
            byte[] encrypted = Convert.FromBase64String(encryptedB64);
            return Decrypt(encrypted);
        }
    }
}
