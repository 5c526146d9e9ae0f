using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;

namespace DiscoveryService.Common
{
    public class WADetails
    {
        /// <summary>
        /// Returns an ID in the analytics database, This should match the Analytics GetId function
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Guid GetWAId(string id)
        {
            return new Guid(GetHash(id));
        }

        /// <summary>
        /// Returns the analytics ID for a Guid, or an empty Guid for an empty one
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Guid GetWAId(Guid Id)
        {
            if (Id == Guid.Empty) { return Guid.Empty; }

            return GetWAId(Id.ToString());
        }

        public static Guid GetWebWAId(Guid SiteId, Guid WebId)
        {
            if (SiteId == Guid.Empty || WebId == Guid.Empty) { return Guid.Empty; }

            // Site and web ids are concatenated in their default "D" string form before hashing,
            // so order matters and the pair maps to one stable id.
            return GetWAId(SiteId.ToString() + WebId.ToString());
        }

        public static Int32 GetDateId(DateTime dt)
        {
            // Packs the date as yyyymmdd, e.g. 2014-03-07 becomes 20140307.
            return (dt.Year * 10000) + (dt.Month * 100) + dt.Day;
        }

        public static DateTime GetDateFromId(Int32 id)
        {
            // Ids below 19000101, including zero and negatives, return DateTime.MinValue instead
            // of being parsed.
            if (id < 19000101) return DateTime.MinValue;

            // The format inserts dashes, so 20140307 becomes "2014-03-07" before parsing.
            return DateTime.Parse(id.ToString("####-##-##"));
        }

        #region private methods

        internal static byte[] GetHash(string input)
        {
            if (input == null)
            {
                return null;
            }

            MD5 md5Hasher = MD5.Create();
            // Text is hashed as UTF-16 (Encoding.Unicode) bytes; changing the encoding changes
            // every derived id.
            return md5Hasher.ComputeHash(System.Text.Encoding.Unicode.GetBytes(input));
        }

        #endregion
    }
}
