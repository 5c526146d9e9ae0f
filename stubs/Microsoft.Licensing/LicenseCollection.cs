// Stand-in for the licensing vendor's SDK: a list of licences read from the licence storage.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Licensing
{
    public class LicenseCollection : ILicenseCollection
    {
        private readonly List<ILicense> licenses = new List<ILicense>();

        public int Count
        {
            get { return licenses.Count; }
        }

        public IEnumerator<ILicense> GetEnumerator()
        {
            return licenses.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
