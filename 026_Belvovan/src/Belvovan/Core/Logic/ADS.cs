using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using galsaRio.Logic;

namespace Belvovan.Core.Logic
{
    /// <summary>
    /// Layout and key of the stored domain credentials (table xcSiteAssignment): the columns written
    /// for each row, and the AES key and IV ActDirGroupUserSupport encrypts them with. The key is
    /// derived from the ENCRYPTIONPASSPHRASE setting, so the same input always gives the same
    /// output, as the lookup by encrypted domain requires.
    /// </summary>
    public static class ADS
    {
        private static readonly byte[] salt = Encoding.UTF8.GetBytes("xcSiteAssignment");

        /// <summary>
        /// The data columns in write order: "Version" (the domain) and "ServerComment" (user name
        /// and password); the others hold filler.
        /// </summary>
        public static List<string> FillColNameList()
        {
            return new List<string> { "ServerName", "Version", "ServerType", "ServerComment", "ServerState" };
        }

        public static void SetSMT(SymmetricAlgorithm aes)
        {
            string passphrase = CoreCommon.getAppSettings("ENCRYPTIONPASSPHRASE") ?? string.Empty;
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(passphrase, salt, 1000))
            {
                aes.Key = derive.GetBytes(aes.KeySize / 8);
                aes.IV = derive.GetBytes(aes.BlockSize / 8);
            }
        }
    }
}
