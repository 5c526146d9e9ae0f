// Stands in for Microsoft.SharePoint.Client.ContentType of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ContentType : ClientObject
    {
        [ServerName("Id")]
        public ContentTypeId Id { get { return Get<ContentTypeId>(); } }
        public string Name { get { return Get<string>(); } set { Set(value); } }
        public string Description { get { return Get<string>(); } set { Set(value); } }
        public string Group { get { return Get<string>(); } set { Set(value); } }
        public bool Hidden { get { return Get<bool>(); } set { Set(value); } }
        public bool Sealed { get { return Get<bool>(); } set { Set(value); } }
        public bool ReadOnly { get { return Get<bool>(); } set { Set(value); } }
        public string SchemaXml { get { return Get<string>(); } }
        public FieldCollection Fields { get { return Child<FieldCollection>("Fields"); } }
        public FieldLinkCollection FieldLinks { get { return Child<FieldLinkCollection>("FieldLinks"); } }
        public ContentType Parent { get { return Child<ContentType>("Parent"); } }
        /// <summary>
        /// updateChildren is ignored in this stub; the library also pushes the changes to content
        /// types that inherit from this one.
        /// </summary>
        public void Update(bool updateChildren) { QueueUpdate(); }
        public void DeleteObject() { Queue(() => ServerValues.Invoke(Server, "Delete")); }
    }
}
