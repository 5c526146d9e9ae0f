// Stand-in for Microsoft.SharePoint.SPContentTypeId: the hexadecimal id of a content type ("0x0101..."),
// whose parent's id is a prefix of it.
using System;

namespace Microsoft.SharePoint
{
    [Serializable]
    public struct SPContentTypeId
    {
        private readonly string id;

        public SPContentTypeId(string id)
        {
            if (string.IsNullOrEmpty(id) || !id.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Invalid content type id: " + id);
            this.id = id.ToUpperInvariant().Replace("0X", "0x");
        }

        public SPContentTypeId Parent
        {
            get
            {
                string s = id ?? "0x";
                if (s.Length <= 4) return new SPContentTypeId("0x");
                // A child id adds "00" and a 32-digit guid, or two hexadecimal digits.
                if (s.Length > 36 && s.Substring(s.Length - 34, 2) == "00") return new SPContentTypeId(s.Substring(0, s.Length - 34));
                return new SPContentTypeId(s.Substring(0, s.Length - 2));
            }
        }

        public bool IsChildOf(SPContentTypeId id2)
        {
            return (id ?? "").StartsWith(id2.id ?? "0x", StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString() { return id ?? "0x"; }
        public override bool Equals(object obj) { return obj is SPContentTypeId && string.Equals(((SPContentTypeId)obj).id, id, StringComparison.OrdinalIgnoreCase); }
        public override int GetHashCode() { return (id ?? "").ToUpperInvariant().GetHashCode(); }
        public static bool operator ==(SPContentTypeId a, SPContentTypeId b) { return a.Equals(b); }
        public static bool operator !=(SPContentTypeId a, SPContentTypeId b) { return !a.Equals(b); }
    }
}
