using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Common
{
    public static class RSAFromPkcs8
    {
        /// <summary>
        /// Base64 of the PKCS#1 v1.5 encryption of the data's bytes in that charset, under a
        /// "BEGIN PUBLIC KEY" PEM key.
        /// </summary>
        public static string EncryptData(string data, string publicKeyPem, string charset)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(ReadPublicKey(publicKeyPem));
                return Convert.ToBase64String(rsa.Encrypt(Encoding.GetEncoding(charset).GetBytes(data), false));
            }
        }

        // SubjectPublicKeyInfo: SEQUENCE { SEQUENCE { algorithm }, BIT STRING { SEQUENCE { n, e } } }
        private static RSAParameters ReadPublicKey(string pem)
        {
            byte[] der = Convert.FromBase64String(Regex.Replace(pem, @"-----[^-]+-----|\s", ""));
            int pos = 0;
            ReadHeader(der, ref pos);
            int algorithmLength = ReadHeader(der, ref pos);
            pos += algorithmLength;
            ReadHeader(der, ref pos);
            pos++; // the bit string's count of unused bits
            ReadHeader(der, ref pos);
            return new RSAParameters { Modulus = ReadInteger(der, ref pos), Exponent = ReadInteger(der, ref pos) };
        }

        // Steps over a tag and its length; returns the length.
        private static int ReadHeader(byte[] der, ref int pos)
        {
            pos++;
            int length = der[pos++];
            if (length > 0x7F)
            {
                int count = length & 0x7F;
                length = 0;
                while (count-- > 0)
                {
                    length = (length << 8) | der[pos++];
                }
            }
            return length;
        }

        private static byte[] ReadInteger(byte[] der, ref int pos)
        {
            int length = ReadHeader(der, ref pos);
            int start = pos;
            pos += length;
            // An unsigned value is stored with a leading zero when its top bit is set.
            while (der[start] == 0 && length > 1)
            {
                start++;
                length--;
            }
            byte[] value = new byte[length];
            Array.Copy(der, start, value, 0, length);
            return value;
        }
    }
}
