// Stand-in for Microsoft.SharePoint.SPViewFieldCollection: the internal names of the columns a view
// shows (a column of the list by its internal name; a computed column such as LinkTitle by name).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPViewFieldCollection : IEnumerable<string>
    {
        private readonly SPList list;
        private readonly List<string> names = new List<string>();

        internal SPViewFieldCollection(SPList list)
        {
            this.list = list;
        }

        public int Count { get { return names.Count; } }

        public bool Exists(string strField)
        {
            return names.Contains(strField);
        }

        public void Add(string strField)
        {
            string name = list.Fields.ContainsField(strField) ? list.Fields.GetField(strField).InternalName : strField;
            if (!names.Contains(name)) names.Add(name);
        }

        public void Delete(string strField)
        {
            names.Remove(list.Fields.ContainsField(strField) ? list.Fields.GetField(strField).InternalName : strField);
        }

        public IEnumerator<string> GetEnumerator() { return names.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public System.Collections.Specialized.StringCollection ToStringCollection()
        {
            System.Collections.Specialized.StringCollection c = new System.Collections.Specialized.StringCollection();
            c.AddRange(names.ToArray());
            return c;
        }

        public string this[int index] { get { return names[index]; } }

        public void Add(SPField field)
        {
            Add(field.InternalName);
        }
    }
}
