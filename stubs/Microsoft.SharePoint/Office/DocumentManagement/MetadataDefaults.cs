// Stand-in for Microsoft.Office.DocumentManagement.MetadataDefaults: the location-based column defaults of
// a document library (per folder: column name -> default value). Changes are made on a working copy and
// kept for the list by Update.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace Microsoft.Office.DocumentManagement
{
    public class MetadataDefaults
    {
        private static readonly Dictionary<Guid, Dictionary<string, Dictionary<string, string>>> saved =
            new Dictionary<Guid, Dictionary<string, Dictionary<string, string>>>();

        private readonly SPList list;
        private readonly Dictionary<string, Dictionary<string, string>> defaults =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public MetadataDefaults(SPList list)
        {
            if (list == null) throw new ArgumentNullException("list");
            this.list = list;
            lock (saved)
            {
                Dictionary<string, Dictionary<string, string>> kept;
                if (saved.TryGetValue(list.ID, out kept))
                    foreach (KeyValuePair<string, Dictionary<string, string>> folder in kept)
                        defaults[folder.Key] = new Dictionary<string, string>(folder.Value, StringComparer.OrdinalIgnoreCase);
            }
        }

        public bool SetFieldDefault(SPFolder folder, string fieldName, string value)
        {
            if (folder == null) throw new ArgumentNullException("folder");
            Dictionary<string, string> fields;
            if (!defaults.TryGetValue(folder.ServerRelativeUrl, out fields))
            {
                fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                defaults[folder.ServerRelativeUrl] = fields;
            }
            fields[fieldName] = value;
            return true;
        }

        public bool RemoveFieldDefault(SPFolder folder, string fieldName)
        {
            if (folder == null) throw new ArgumentNullException("folder");
            Dictionary<string, string> fields;
            return defaults.TryGetValue(folder.ServerRelativeUrl, out fields) && fields.Remove(fieldName);
        }

        /// <summary>
        /// SharePoint writes the location-based defaults into the library itself. This stub keeps
        /// them only in the static in-process table, keyed by list ID, so they last only as long as
        /// the process and no file in the library changes.
        /// </summary>
        public void Update()
        {
            lock (saved)
            {
                Dictionary<string, Dictionary<string, string>> copy = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, Dictionary<string, string>> folder in defaults)
                    copy[folder.Key] = new Dictionary<string, string>(folder.Value, StringComparer.OrdinalIgnoreCase);
                saved[list.ID] = copy;
            }
        }
    }
}
