// Stand-in for the licensing vendor's SDK: the licences the storage holds for a product.
using System.Collections.Generic;

namespace Microsoft.Licensing
{
    public interface ILicenseCollection : IEnumerable<ILicense>
    {
        int Count { get; }
    }
}
