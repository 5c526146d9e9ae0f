// Stand-in for Microsoft.SharePoint.SPViewFieldCollection: the names of the columns a view shows.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPViewFieldCollection : IEnumerable
    {
        private readonly List<string> names = new List<string>();

        internal SPViewFieldCollection()
        {
        }

        public int Count { get { return names.Count; } }

        public void Add(string strField)
        {
            if (!Exists(strField)) names.Add(strField);
        }

        public bool Exists(string strField)
        {
            return names.Exists(n => string.Equals(n, strField, StringComparison.OrdinalIgnoreCase));
        }

        public void Delete(string strField)
        {
            names.RemoveAll(n => string.Equals(n, strField, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator() { return names.GetEnumerator(); }
    }
}
