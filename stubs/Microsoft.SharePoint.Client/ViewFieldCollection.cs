// Stands in for Microsoft.SharePoint.Client.ViewFieldCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ViewFieldCollection : ClientObject, IEnumerable<string>
    {
        private List<string> names;
        internal override void OnRefresh(object server)
        {
            names = server == null ? new List<string>() : ((System.Collections.IEnumerable)server).Cast<object>().Select(n => n.ToString()).ToList();
        }
        private List<string> Names { get { if (names == null) throw new CollectionNotInitializedException(); return names; } }
        public int Count { get { return Names.Count; } }
        public string this[int index] { get { return Names[index]; } }
        public IEnumerator<string> GetEnumerator() { return Names.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public void Add(string strField)
        {
            if (names != null)
                names.Add(strField);
            Queue(() => ServerValues.Invoke(Server, "Add", strField));
        }
        public void Remove(string strField)
        {
            if (names != null)
                names.Remove(strField);
            Queue(() => ServerValues.Invoke(Server, "Delete", strField));
        }
        public void RemoveAll()
        {
            if (names != null)
                names.Clear();
            Queue(() => ServerValues.Invoke(Server, "DeleteAll"));
        }
    }
}
