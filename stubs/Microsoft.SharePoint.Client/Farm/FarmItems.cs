// Part of the client object model stand-in: list items of the farm as the client object model shows them.
// User, lookup and link values travel as FieldUserValue, FieldLookupValue and FieldUrlValue, the farm keeps
// them in their text forms ("3;#Jane Doe", "http://host/page, Description").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint;

namespace Microsoft.SharePoint.Client
{
    internal static class FarmItems
    {
        public static Dictionary<string, object> FieldValues(object server)
        {
            SPListItem item = server as SPListItem;
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (item == null)
                return values;
            values["ID"] = item.ID;
            foreach (SPField field in item.Fields)
                values[field.InternalName] = ToClient(item.Web, field, item[field.InternalName]);
            return values;
        }

        private static object ToClient(SPWeb web, SPField field, object value)
        {
            string text = value as string;
            if (text == null)
                return value;
            switch (field.Type)
            {
                case SPFieldType.User:
                case SPFieldType.Lookup:
                    List<FieldLookupValue> lookups = new List<FieldLookupValue>();
                    string[] parts = text.Split(new[] { ";#" }, StringSplitOptions.None);
                    for (int i = 0; i + 1 < parts.Length; i += 2)
                    {
                        int id;
                        int.TryParse(parts[i], out id);
                        if (field.Type == SPFieldType.User)
                        {
                            SPUser user = web.SiteUsers.Cast<SPUser>().FirstOrDefault(u => u.ID == id);
                            lookups.Add(new FieldUserValue { LookupId = id, LookupValue = parts[i + 1], Email = user == null ? null : user.Email });
                        }
                        else
                            lookups.Add(new FieldLookupValue { LookupId = id, LookupValue = parts[i + 1] });
                    }
                    // A multi-value lookup or person column holding one value comes back here as a
                    // single FieldLookupValue or FieldUserValue, while the client library returns
                    // an array for multi-value columns whatever the count.
                    if (lookups.Count > 1)
                        return field.Type == SPFieldType.User ? (object)lookups.Cast<FieldUserValue>().ToArray() : lookups.ToArray();
                    return lookups.FirstOrDefault();
                case SPFieldType.URL:
                    int comma = text.IndexOf(", ", StringComparison.Ordinal);
                    return new FieldUrlValue { Url = comma < 0 ? text : text.Substring(0, comma), Description = comma < 0 ? text : text.Substring(comma + 2) };
                default:
                    return value;
            }
        }

        private static object ToFarm(object value)
        {
            FieldLookupValue lookup = value as FieldLookupValue;
            if (lookup != null)
                return lookup.LookupId + ";#" + lookup.LookupValue;
            IEnumerable<FieldLookupValue> lookups = value as IEnumerable<FieldLookupValue>;
            if (lookups != null)
                return string.Join(";#", lookups.Select(l => l.LookupId + ";#" + l.LookupValue));
            FieldUrlValue url = value as FieldUrlValue;
            if (url != null)
                return url.Url + ", " + (url.Description ?? url.Url);
            return value;
        }

        public static void SetFieldValues(object server, Dictionary<string, object> values)
        {
            SPListItem item = server as SPListItem;
            if (item == null)
                return;
            foreach (KeyValuePair<string, object> value in values)
                item[value.Key] = ToFarm(value.Value);
        }

        public static object Add(object server, ListItemCreationInformation parameters)
        {
            SPList list = (SPList)server;
            if (parameters != null && parameters.UnderlyingObjectType == FileSystemObjectType.Folder)
            {
                SPFolder parent = string.IsNullOrEmpty(parameters.FolderUrl) ? list.RootFolder : list.ParentWeb.GetFolder(parameters.FolderUrl);
                SPFolder folder = parent.SubFolders.Add(parameters.LeafName);
                return folder;
            }
            return list.AddItem();
        }

        /// <summary>Runs the CAML of a client query (its View element) through the farm's own query.</summary>
        public static object Query(object server, CamlQuery camlQuery)
        {
            SPList list = (SPList)server;
            SPQuery query = new SPQuery();
            if (camlQuery != null && !string.IsNullOrEmpty(camlQuery.ViewXml))
            {
                XElement view = XElement.Parse(camlQuery.ViewXml);
                XElement where = view.Element("Query");
                if (where != null)
                    query.Query = string.Concat(where.Nodes().Select(n => n.ToString()));
                XElement fields = view.Element("ViewFields");
                if (fields != null)
                    query.ViewFields = string.Concat(fields.Nodes().Select(n => n.ToString()));
                XElement rowLimit = view.Element("RowLimit");
                if (rowLimit != null)
                    query.RowLimit = uint.Parse(rowLimit.Value.Trim());
                XAttribute scope = view.Attribute("Scope");
                if (scope != null)
                    query.ViewAttributes = "Scope=\"" + scope.Value + "\"";
            }
            if (camlQuery != null && !string.IsNullOrEmpty(camlQuery.FolderServerRelativeUrl))
                query.Folder = list.ParentWeb.GetFolder(camlQuery.FolderServerRelativeUrl);
            if (camlQuery != null)
                query.DatesInUtc = camlQuery.DatesInUtc;
            return list.GetItems(query);
        }
    }
}
