/*
 * Returns cached ADCredentials for an ID, building them on a cache miss from the dictionary
 * GetCredentials returns. The first entry's value is split into domain and username, and the
 * second entry's value is the password. New credentials are cached with no sliding expiry, and any
 * result without a password throws.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Belvovan.SPAccessAdmin;
using Belvovan.CommonCore;
using System.Linq;
using mivaTec;
using System.Data.SqlClient;

namespace Belvovan.AdminUtils
{
    public class ADCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
    }

    public static class CPOperator
    {

        public static Dictionary<string, string> GetCredentials(string applicationID) 
        {
            return new Dictionary<string, string>();
        }

        public static string ToClrString(SecureString secureString)
        {
            throw new InvalidOperationException("Should not come here in sandbox version");
        }

        public static ADCredentials GetOperator(string Id)
        {
            ADCredentials adOper = (ADCredentials)xcCache.getStoredCacheObject(Id + "Operator", false);
            if (adOper == null)
            {
                adOper = new ADCredentials();
                Dictionary<string, string> dict = GetCredentials(Id);

                if (dict != null && dict.Count > 0)
                {
                    // For "CORP\svc", d is 4, so domain is "CORP" and the length is 8-4-1=3,
                    // giving "svc"; without a backslash, Domain stays null.
                    string op = dict.ElementAt<KeyValuePair<string, string>>(0).Value;
                    int d = op.IndexOf('\\');
                    string domain = "";
                    string username = op;
                    if (d >= 0)
                    {
                        domain = op.Substring(0, d);
                        username = op.Substring(d + 1, op.Length - domain.Length - 1);
                        adOper.Domain = domain;
                    }

                    // This needs at least two entries, or ElementAt throws.
                    string password = dict.ElementAt<KeyValuePair<string, string>>(1).Value;
                    adOper.Username = username;
                    adOper.Password = password;

                    // An expiry of -1 is not positive, so StoreCacheObject stores the entry as
                    // NotRemovable with no sliding expiration.
                    xcCache.StoreCacheObject(adOper, Id + "Operator", -1);
                }
            }
            // With an empty or null dictionary nothing is cached and Password stays null, so this
            // throws.
            if (adOper == null || string.IsNullOrEmpty(adOper.Password))
                throw new Exception("Cannot get credetials for ControlPoint Operator Account " + Id);

            return adOper;
        }

        public static ADCredentials GetOperator()
        {
            return GetOperator("BelvovanControlPoint");
        }

        public static ADCredentials GetSQLOperator()
        {
            return GetOperator("BelvovanXcAdmin");
        }

    }
}
