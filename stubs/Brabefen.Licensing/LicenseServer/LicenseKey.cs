// Stand-in for the licence vendor's SDK: a licence key as typed by the customer. Validate checks its form
// only (digits, at least six once dashes are dropped, starting with the product code); it grants nothing.
using System;
using System.Linq;

namespace Brabefen.Licensing.LicenseServer
{
    public class LicenseKey
    {
        private readonly string _key;

        public LicenseKey(string key)
        {
            _key = (key ?? "").Replace("-", "").Replace(" ", "").Trim();
        }

        public bool Validate(int productCode)
        {
            return _key.Length >= 6
                && _key.All(char.IsDigit)
                && _key.StartsWith(productCode.ToString(), StringComparison.Ordinal);
        }
    }
}
