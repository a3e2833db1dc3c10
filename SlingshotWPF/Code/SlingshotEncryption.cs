/*
 * Encrypts and decrypts strings with AES, drawing both the key and the IV from one
 * Rfc2898DeriveBytes (PBKDF2) stream over a fixed passphrase and salt, with ciphertext carried as
 * Base64. Decryption inverts encryption only if both sides derive the same bytes in the same
 * order: key first, then IV. Encryption sets 1000 iterations explicitly, while decryption relies
 * on the constructor default, which is also 1000. Changing the count on one side alone breaks
 * round-tripping. Null or empty input returns null from either method.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace SlingshotWPF.Code
{
    public static class SlingshotEncryption
    {
        /// <summary>
        /// Changing PASS or SALT means previously stored ciphertext no longer decrypts, and
        /// DecryptString then returns it unchanged.
        /// </summary>
        private const string PASS = @"PASSPHRASE_PLACEHOLDER";
        private const string SALT = @"SALT_PLACEHOLDER";
        
        /// <param name="plainText">text to be encrypted</param>
        public static string EncryptString(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
                return null;

            string EncryptedPassword;

            //Prepare the arrays to be used in the encryption process.
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            byte[] saltBytes = Encoding.UTF8.GetBytes(SALT);

            

            using (var password = new Rfc2898DeriveBytes(PASS, saltBytes, 1000))
            {
                //Create an AES cryptor object that we'll use to encrypt our plain text.
                using (var aesProvider = new AesManaged())
                {

                    // For AES the only block size is 128 bits, and the largest legal key is 256
                    // bits, so the key takes 32 derived bytes and the IV the next 16.
                    aesProvider.BlockSize = aesProvider.LegalBlockSizes[0].MaxSize;
                    aesProvider.KeySize = aesProvider.LegalKeySizes[0].MaxSize;
                    // GetBytes continues the same derived stream, so this call order fixes which
                    // bytes become the key and which the IV; DecryptString must use the same
                    // order.
                    aesProvider.Key = password.GetBytes(aesProvider.KeySize / 8);
                    aesProvider.IV = password.GetBytes(aesProvider.BlockSize / 8);

                    ICryptoTransform cryptoTransform = aesProvider.CreateEncryptor();
                    using (MemoryStream memStr = new MemoryStream())
                    {
                        using (CryptoStream encryptionStream = new CryptoStream(memStr, cryptoTransform, CryptoStreamMode.Write))
                        {
                            encryptionStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                            encryptionStream.Flush();
                            // Closing writes the final padded block, so memStr must be read only
                            // after this. With PKCS7 padding, a 5-byte plaintext becomes 16 bytes
                            // of ciphertext, or 24 Base64 characters.
                            encryptionStream.Close();
                        }

                        //Convert our encrypted data from a memory stream into a Base64-encoded string.
                        byte[] encryptedString = memStr.ToArray();
                        EncryptedPassword = Convert.ToBase64String(encryptedString);
                        memStr.Close();
                    }
                }
              }
            return EncryptedPassword;
        }
        /// <param name="encryptedString">encrypted text to be decrypted</param>
        public static string DecryptString(string encryptedString)
        {
            if (string.IsNullOrEmpty(encryptedString))
                return null;
            byte[] cipherTextBytes;
            try
            {
                // Input that is not Base64 is logged and yields an empty string rather than null.
                cipherTextBytes = Convert.FromBase64String(encryptedString);
            }
            catch (Exception ex)
            {
                SlingshotLog.WriteLine("Unable to decrypt string. Encrypted string not base64. Exception: " + ex.Message, SlingshotLog.Level.Debug);
                return String.Empty;
            }
            // check length divisible for 8
            if ((cipherTextBytes.Length % 8) != 0)
            {
                SlingshotLog.WriteLine("Unable to decrypt string. Length not divisible by 8. Length: " + cipherTextBytes.Length.ToString(), SlingshotLog.Level.Debug);
                return String.Empty;
            }

            string DecryptData = null;
            //Prepare the arrays to be used in the encryption process.
            byte[] saltBytes = Encoding.UTF8.GetBytes(SALT);
            

            try
            {
                // No iteration count is given here, so the default of 1000 matches the count used
                // in EncryptString.
                using (Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(PASS, saltBytes))
                {
                    using (var aesProvider = new AesManaged())
                    {
                        //Set the correct block and key size. They're constant, so we should always know these values apriori.  
                        aesProvider.BlockSize = aesProvider.LegalBlockSizes[0].MaxSize;
                        aesProvider.KeySize = aesProvider.LegalKeySizes[0].MaxSize;
                        aesProvider.Key = password.GetBytes(aesProvider.KeySize / 8);
                        aesProvider.IV = password.GetBytes(aesProvider.BlockSize / 8);

                        ICryptoTransform cryptoTransform = aesProvider.CreateDecryptor();
                        using (MemoryStream memStr = new MemoryStream())
                        {
                            using (CryptoStream decryptionStream = new CryptoStream(memStr, cryptoTransform, CryptoStreamMode.Write))
                            {
                                decryptionStream.Write(cipherTextBytes, 0, cipherTextBytes.Length);
                                decryptionStream.Flush();
                                // Closing processes the last block and strips the padding; a wrong
                                // key or corrupted data typically throws here.
                                decryptionStream.Close();
                            }

                            byte[] decryptedData = memStr.ToArray();
                            DecryptData = Encoding.UTF8.GetString(decryptedData, 0, decryptedData.Length);
                            memStr.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SlingshotLog.WriteLine("Unable to decrypt string. Exception: " + ex.Message, SlingshotLog.Level.Debug);
                // A decryption error returns the input unchanged, unlike the bad-Base64 and
                // bad-length cases, which return an empty string.
                return encryptedString;
            }
            return DecryptData;
        }
    }
}
