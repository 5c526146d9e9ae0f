// Stand-in for Microsoft.SharePoint.SPContentTypeCollection: the content types of a web or list, by position, name or id.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPContentTypeCollection : IEnumerable<SPContentType>
    {
        private readonly List<SPContentType> types = new List<SPContentType>();

        internal SPContentTypeCollection(SPFieldCollection fieldSource)
        {
            FieldSource = fieldSource;
        }

        internal SPFieldCollection FieldSource { get; private set; }

        public int Count { get { return types.Count; } }
        public SPContentType this[int index] { get { return types[index]; } }
        public SPContentType this[string name] { get { return types.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)); } }
        public SPContentType this[SPContentTypeId id] { get { return types.Find(t => t.Id == id); } }

        public SPContentType Add(SPContentType contentType)
        {
            contentType.Collection = this;
            types.Add(contentType);
            return contentType;
        }

        public void Delete(SPContentTypeId id)
        {
            types.RemoveAll(t => t.Id == id);
        }

        public IEnumerator<SPContentType> GetEnumerator() { return types.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
