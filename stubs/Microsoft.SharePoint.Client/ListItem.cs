// Stands in for Microsoft.SharePoint.Client.ListItem of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ListItem : SecurableObject
    {
        [ServerName("ID")]
        public int Id { get { return Get<int>(); } }
        public string DisplayName { get { return Get<string>(); } }
        public FileSystemObjectType FileSystemObjectType { get { return Get<FileSystemObjectType>(); } }
        public BasePermissions EffectiveBasePermissions { get { return Get<BasePermissions>(); } }
        public File File { get { return Child<File>("File"); } }
        public Folder Folder { get { return Child<Folder>("Folder"); } }
        public ContentType ContentType { get { return Child<ContentType>("ContentType"); } }
        public List ParentList { get { return Child<List>("ParentList"); } }
        public AttachmentCollection AttachmentFiles { get { return Child<AttachmentCollection>("Attachments"); } }
        private Dictionary<string, object> fieldValues;
        private readonly Dictionary<string, object> setValues = new Dictionary<string, object>();
        /// <summary>
        /// Returns a copy with pending sets merged in, so editing it changes nothing on the item,
        /// unlike the real property, which returns the item's own dictionary.
        /// </summary>
        public Dictionary<string, object> FieldValues
        {
            get
            {
                if (fieldValues == null)
                    throw new PropertyOrFieldNotInitializedException("FieldValues");
                Dictionary<string, object> all = new Dictionary<string, object>(fieldValues);
                foreach (KeyValuePair<string, object> set in setValues)
                    all[set.Key] = set.Value;
                return all;
            }
        }
        public FieldStringValues FieldValuesAsText { get { return Child<FieldStringValues>(() => Server); } }
        public object this[string fieldName]
        {
            get
            {
                object value;
                if (setValues.TryGetValue(fieldName, out value))
                    return value;
                if (fieldValues == null)
                    throw new PropertyOrFieldNotInitializedException(fieldName);
                fieldValues.TryGetValue(fieldName, out value);
                return value;
            }
            set { setValues[fieldName] = value; }
        }
        internal override void OnRefresh(object server)
        {
            fieldValues = FarmItems.FieldValues(server);
            if (server != null)
                SetLoaded("EffectiveBasePermissions", FarmPermissions.OfCurrentUser(server));
        }
        public void Update()
        {
            Dictionary<string, object> values = new Dictionary<string, object>(setValues);
            setValues.Clear();
            Queue(delegate
            {
                FarmItems.SetFieldValues(Server, values);
                ServerValues.Save(Server);
                fieldValues = FarmItems.FieldValues(Server);
            });
        }
        public void DeleteObject() { Queue(() => ServerValues.Invoke(Server, "Delete")); }
        internal static ListItem Add(List list, ListItemCreationInformation parameters)
        {
            ListItem item = Create<ListItem>(list.Context, null);
            list.Context.Queue(() => item.Bind(FarmItems.Add(list.Server, parameters)));
            return item;
        }
    }
}
