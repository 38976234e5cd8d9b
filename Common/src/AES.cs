/*
 * Encrypts a UTF-8 string with AES in CBC mode and returns it as Base64, and reverses that. Both
 * methods derive the same key and IV from the fixed password and salt with Rfc2898DeriveBytes, so
 * ciphertext decrypts only when these constants are unchanged. Decryption turns every failure into
 * an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common {
    public static class Aes {
        static readonly string PasswordHash;
        /// <summary>
        /// Used as the salt together with PasswordHash, so changing either one makes existing
        /// ciphertexts undecryptable.
        /// </summary>
        static readonly string SaltKey = "Q~xkE_o0sI8G{ql7EM9z_lOE385cbvE~GSDIM6H56Cf6061z5&Kz];dKY3]yiOd@";
        public static string Encrypt_AES(string input) {
            byte[] plainText = Encoding.UTF8.GetBytes(input);
            byte[] saltBytes = Encoding.UTF8.GetBytes(SaltKey);

            AesManaged symmetricKey = new AesManaged();
            symmetricKey.Mode = CipherMode.CBC; symmetricKey.Padding = PaddingMode.PKCS7;
            Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(PasswordHash, saltBytes);

            // For AesManaged these sizes are a 128-bit block and a 256-bit key. The sizes are set
            // before Key and IV are assigned.
            symmetricKey.BlockSize = symmetricKey.LegalBlockSizes[0].MaxSize;
            symmetricKey.KeySize = symmetricKey.LegalKeySizes[0].MaxSize;

            symmetricKey.Key = password.GetBytes(symmetricKey.KeySize / 8);
            // GetBytes continues the same derived stream, so the IV is the 16 bytes that follow
            // the 32 key bytes. Decrypt_AES must draw them in the same order.
            symmetricKey.IV = password.GetBytes(symmetricKey.BlockSize / 8);

            ICryptoTransform encryptor = symmetricKey.CreateEncryptor();

            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            cryptoStream.Write(plainText, 0, plainText.Length);
            // Closing flushes the final PKCS7-padded block. For example, "hi" becomes 16 bytes,
            // which is 24 Base64 characters.
            cryptoStream.Close();

            string cipherText = Convert.ToBase64String(memoryStream.ToArray());

            return cipherText;
        }

        public static string Decrypt_AES(string input) {
            try {
                // Valid ciphertext is at least one block, which is 24 Base64 characters, so inputs
                // of 10 characters or fewer are rejected here. A null input throws and is caught
                // below.
                bool TooShort = (input.Length <= 10);
                byte[] cipherTextBytes;

                if (TooShort)
                    return string.Empty;
                else
                    cipherTextBytes = Convert.FromBase64String(input);

                byte[] saltBytes = Encoding.UTF8.GetBytes(SaltKey);
                AesManaged symmetricKey = new AesManaged();
                symmetricKey.Mode = CipherMode.CBC; symmetricKey.Padding = PaddingMode.PKCS7;

                symmetricKey.BlockSize = symmetricKey.LegalBlockSizes[0].MaxSize;
                symmetricKey.KeySize = symmetricKey.LegalKeySizes[0].MaxSize;

                Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(PasswordHash, saltBytes);

                symmetricKey.Key = password.GetBytes(symmetricKey.KeySize / 8);
                symmetricKey.IV = password.GetBytes(symmetricKey.BlockSize / 8);

                ICryptoTransform decryptor = symmetricKey.CreateDecryptor();

                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write);

                cryptoStream.Write(cipherTextBytes, 0, cipherTextBytes.Length);
                cryptoStream.Close();

                byte[] plainTextBytes = memoryStream.ToArray();

                string plainText = Encoding.UTF8.GetString(plainTextBytes, 0, plainTextBytes.Length);

                return plainText;

            } catch {
                // Bad Base64, wrong padding or a null input all return here, and the result looks
                // the same as a decrypted empty string.
                return string.Empty;
            }
        }
        /// <summary>
        /// Runs before either method is first used, so PasswordHash is set before key derivation
        /// reads it.
        /// </summary>
        static Aes()
        {
            PasswordHash = "Journey To 6.000 Likes - v2 Network"; // Password Hash
        }
    }
}
