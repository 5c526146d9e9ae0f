// Stands in for Microsoft.SharePoint.Client.Field of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class Field : ClientObject
    {
        public Guid Id { get { return Get<Guid>(); } }
        public string Title { get { return Get<string>(); } set { Set(value); } }
        public string InternalName { get { return Get<string>(); } }
        public string StaticName { get { return Get<string>(); } }
        public string Description { get { return Get<string>(); } set { Set(value); } }
        [ServerName("Type")]
        public FieldType FieldTypeKind { get { return Get<FieldType>(); } }
        public string TypeAsString { get { return Get<string>(); } }
        public string TypeDisplayName { get { return Get<string>(); } }
        public string TypeShortDescription { get { return Get<string>(); } }
        public bool Hidden { get { return Get<bool>(); } set { Set(value); } }
        public bool ReadOnlyField { get { return Get<bool>(); } set { Set(value); } }
        public bool Required { get { return Get<bool>(); } set { Set(value); } }
        public bool Indexed { get { return Get<bool>(); } set { Set(value); } }
        public bool EnforceUniqueValues { get { return Get<bool>(); } set { Set(value); } }
        public bool Sealed { get { return Get<bool>(); } set { Set(value); } }
        public bool CanBeDeleted { get { return Get<bool>(); } }
        public bool FromBaseType { get { return Get<bool>(); } }
        public string DefaultValue { get { return Get<string>(); } set { Set(value); } }
        public string SchemaXml { get { return Get<string>(); } set { Set(value); } }
        public string Group { get { return Get<string>(); } }
        public void Update() { QueueUpdate(); }
        public void DeleteObject() { Queue(() => ServerValues.Invoke(Server, "Delete")); }
    }
}
