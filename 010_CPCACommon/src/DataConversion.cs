using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CPCACommon
{
    /// <summary>
    /// Conversions of values read from the settings list and the admin database, and the pass-phrase
    /// encryption of file contents.
    /// </summary>
    public static class DataConversion
    {
        /// <summary>
        /// "true" or "1" (any case) and a boxed true give true; anything else false.
        /// </summary>
        public static bool xc2Bool(object o)
        {
            if (o == null || o is DBNull) return false;
            if (o is bool) return (bool)o;
            string s = o.ToString().Trim().ToLower();
            return s == "true" || s == "1";
        }

        public static int xc2Int(object o)
        {
            int res = 0;
            if (o == null || o is DBNull) return 0;
            if (o is bool) return (bool)o ? 1 : 0;
            return Int32.TryParse(o.ToString(), out res) ? res : 0;
        }

        /// <summary>
        /// "yyyy-MM-dd HH:mm:ss", the date form the SQL text takes.
        /// </summary>
        public static string xcDate2String(DateTime dt)
        {
            return string.Format("{0:u}", dt).Substring(0, 19);
        }

        public static byte[] StringToBytes(string s)
        {
            return Encoding.UTF8.GetBytes(s ?? string.Empty);
        }

        /// <summary>
        /// AES with a key made from the pass phrase; encrypt true encrypts (salt and IV lead the
        /// result), false decrypts what encrypt gave.
        /// </summary>
        public static byte[] CryptBytes(string passPhrase, byte[] data, bool encrypt)
        {
            const int SaltBytes = 16, IvBytes = 16;
            byte[] salt = new byte[SaltBytes];
            byte[] iv = new byte[IvBytes];
            int offset = 0;
            if (encrypt)
            {
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(salt);
                    rng.GetBytes(iv);
                }
            }
            else
            {
                Buffer.BlockCopy(data, 0, salt, 0, SaltBytes);
                Buffer.BlockCopy(data, SaltBytes, iv, 0, IvBytes);
                offset = SaltBytes + IvBytes;
            }

            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passPhrase, salt, 1000))
            using (Aes aes = Aes.Create())
            {
                aes.Key = key.GetBytes(32);
                aes.IV = iv;
                using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                using (MemoryStream ms = new MemoryStream())
                {
                    if (encrypt)
                    {
                        ms.Write(salt, 0, SaltBytes);
                        ms.Write(iv, 0, IvBytes);
                    }
                    using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                    {
                        cs.Write(data, offset, data.Length - offset);
                    }
                    return ms.ToArray();
                }
            }
        }
    }
}
