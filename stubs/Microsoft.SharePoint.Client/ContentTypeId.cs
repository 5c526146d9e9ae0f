// Stands in for Microsoft.SharePoint.Client.ContentTypeId of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ContentTypeId
    {
        private readonly string id;
        public ContentTypeId(string id) { this.id = id; }
        public string StringValue { get { return id; } }
        public override string ToString() { return id; }
        public override bool Equals(object obj) { ContentTypeId other = obj as ContentTypeId; return other != null && string.Equals(other.id, id, StringComparison.OrdinalIgnoreCase); }
        public override int GetHashCode() { return id == null ? 0 : id.ToUpperInvariant().GetHashCode(); }
    }
}
