/*
 * Serializable installer settings whose two passwords are kept encrypted with AES. The setters
 * store whatever they receive. The cipher-text getters encrypt the stored value unless it already
 * decrypts, and the PlainText getters decrypt it, so a password round-trips whether it was set as
 * plain or cipher text. Key and IV come from one derivation of the fixed password and salt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace xcAdmin.Logic
{
    [Serializable]
    public class InstallerData
    {
        private const string EncryptionPassword = "<ENCRYPTION_PASSWORD>";
        private static readonly byte[] EncryptionSalt = Encoding.ASCII.GetBytes("<ENCRYPTION_SALT>");

        private string _serviceAccountPassword;
        private string _sqlUserLoginPassword;

        public string PrimarySite { get; set; }

        public string AdminSite { get; set; }

        public string SiteName { get; set; }

        public int Port { get; set; }

        public string ServiceAccount { get; set; }

        /// <summary>
        /// Reading returns cipher text and writing stores the value as given, so assigning back a
        /// value that was read keeps the field encrypted.
        /// </summary>
        public string ServiceAccountPassword
        {
            get
            {
                return ToCipherText(_serviceAccountPassword);
            }
            set
            {
                _serviceAccountPassword = value;
            }
        }

        public string ServiceAccountPasswordPlainText
        {
            get
            {
                // First treats the field as cipher text. If that throws because plain text was
                // assigned, it decrypts the encrypted form from the getter, which yields the plain
                // value.
                try
                {
                    return Decrypt(_serviceAccountPassword);
                }
                catch (Exception)
                {
                    return Decrypt(ServiceAccountPassword);
                }
            }
        }

        public string DBServerName { get; set; }

        public bool IsSqlLoginAuthentication { get; set; }

        public string SqlUserLogin { get; set; }

        public string SqlUserLoginPassword
        {
            get
            {
                return ToCipherText(_sqlUserLoginPassword);
            }
            set
            {
                _sqlUserLoginPassword = value;
            }
        }

        public string SqlUserLoginPasswordPlainText
        {
            get
            {
                try
                {
                    return Decrypt(_sqlUserLoginPassword);
                }
                catch (Exception)
                {
                    return Decrypt(SqlUserLoginPassword);
                }
            }
        }

        public string HostedSMPT { get; set; }

        public string HostedEmailFrom { get; set; }

        public string HostedFarmGuid { get; set; }

        /// <summary>
        /// A successful Decrypt is the test for input that is already encrypted. Any exception,
        /// such as invalid Base64 or bad padding, makes it encrypt instead.
        /// </summary>
        private string ToCipherText(string value)
        {
            try
            {
                Decrypt(value);
                return value;
            }
            catch (Exception)
            {
                return Encrypt(value);
            }
        }

        private string Encrypt(string clearText)
        {
            // Text is encoded as UTF-16 here and decoded the same way in Decrypt. Changing only
            // one side breaks the round-trip.
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            using (Aes aes = Aes.Create())
            {
                // Key and IV are the first 32 and the next 16 bytes of the same derivation stream.
                // This gives a 256-bit key and the same IV on every call.
                var keyDerivation = new Rfc2898DeriveBytes(EncryptionPassword, EncryptionSalt);
                aes.Key = keyDerivation.GetBytes(32);
                aes.IV = keyDerivation.GetBytes(16);
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(clearBytes, 0, clearBytes.Length);
                        // Closing the CryptoStream flushes the final padded block into ms before
                        // ToArray reads it.
                        cs.Close();
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        private string Decrypt(string cipherText)
        {
            // Throws on input that is not Base64, and throws again during the decrypt if the
            // padding does not check out. ToCipherText relies on both failures.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                var keyDerivation = new Rfc2898DeriveBytes(EncryptionPassword, EncryptionSalt);
                aes.Key = keyDerivation.GetBytes(32);
                aes.IV = keyDerivation.GetBytes(16);
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        cs.Close();
                    }
                    return Encoding.Unicode.GetString(ms.ToArray());
                }
            }
        }
    }
}
