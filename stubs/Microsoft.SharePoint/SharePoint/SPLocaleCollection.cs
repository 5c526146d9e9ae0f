// Stand-in for Microsoft.SharePoint.SPLocaleCollection: the locales of SPRegionalSettings.Locales.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPLocaleCollection : IEnumerable<SPLocale>
    {
        private readonly List<SPLocale> locales;

        internal SPLocaleCollection(IEnumerable<SPLocale> locales)
        {
            this.locales = new List<SPLocale>(locales);
        }

        public int Count { get { return locales.Count; } }

        public SPLocale this[int index] { get { return locales[index]; } }

        public IEnumerator<SPLocale> GetEnumerator()
        {
            return locales.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
