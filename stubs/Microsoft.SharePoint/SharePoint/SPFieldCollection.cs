// Stand-in for Microsoft.SharePoint.SPFieldCollection: a list's columns, by index, by display name or
// internal name, or by id.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.SharePoint
{
    public class SPFieldCollection : SPBaseCollection, IEnumerable<SPField>
    {
        private readonly List<SPField> fields = new List<SPField>();

        internal SPFieldCollection(SPList list)
        {
            List = list;
        }

        public SPList List { get; private set; }
        public int Count { get { return fields.Count; } }
        public SPField this[int index] { get { return fields[index]; } }

        public SPField this[string displayName]
        {
            get { return Required(GetFieldOrNull(displayName), displayName); }
        }

        public SPField this[Guid id]
        {
            get { return Required(fields.Find(f => f.Id == id), id.ToString()); }
        }

        private static SPField Required(SPField field, string name)
        {
            if (field == null) throw new ArgumentException("Value does not fall within the expected range. Column '" + name + "' does not exist.");
            return field;
        }

        public bool ContainsField(string fieldName)
        {
            return GetFieldOrNull(fieldName) != null;
        }

        public SPField GetField(string strName)
        {
            return this[strName];
        }

        public SPField GetFieldByInternalName(string strName)
        {
            return Required(fields.Find(f => string.Equals(f.InternalName, strName, StringComparison.Ordinal)), strName);
        }

        /// <summary>By display name, then internal name, then the decoded internal name
        /// ("Parameter_x0020_Name" for "Parameter Name").</summary>
        internal SPField GetFieldOrNull(string name)
        {
            if (name == null) return null;
            SPField field = fields.Find(f => string.Equals(f.Title, name, StringComparison.OrdinalIgnoreCase))
                ?? fields.Find(f => string.Equals(f.InternalName, name, StringComparison.OrdinalIgnoreCase));
            if (field == null)
            {
                string decoded = XmlConvert.DecodeName(name);
                field = fields.Find(f => string.Equals(f.Title, decoded, StringComparison.OrdinalIgnoreCase));
            }
            return field;
        }

        /// <summary>Adds a column; the internal name is the display name with spaces encoded.</summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            if (ContainsField(strDisplayName))
                throw new SPException("A duplicate field name \"" + strDisplayName + "\" was found.");
            SPField field = Create(XmlConvert.EncodeLocalName(strDisplayName), strDisplayName, type);
            field.Required = bRequired;
            return field.InternalName;
        }

        /// <summary>Adds the column a &lt;Field Type='..' DisplayName='..' Name='..' Required='..'/&gt; element
        /// describes; gives its internal name.</summary>
        public string AddFieldAsXml(string strSchemaXml)
        {
            XmlElement schema = new XmlDocument() { InnerXml = strSchemaXml }.DocumentElement;
            string title = schema.GetAttribute("DisplayName");
            string name = schema.GetAttribute("Name");
            if (name.Length == 0) name = XmlConvert.EncodeLocalName(title);
            if (ContainsField(name) || ContainsField(title))
                throw new SPException("A duplicate field name \"" + name + "\" was found.");
            SPField field = Create(name, title.Length == 0 ? name : title, (SPFieldType)Enum.Parse(typeof(SPFieldType), schema.GetAttribute("Type"), true));
            field.Required = string.Equals(schema.GetAttribute("Required"), "TRUE", StringComparison.OrdinalIgnoreCase);
            return field.InternalName;
        }

        internal SPField Create(string internalName, string title, SPFieldType type)
        {
            SPField field = type == SPFieldType.Choice ? new SPFieldChoice(this, internalName, title)
                : type == SPFieldType.MultiChoice ? new SPFieldMultiChoice(this, internalName, title, type)
                : type == SPFieldType.User ? new SPFieldUser(this, internalName, title)
                : type == SPFieldType.Note ? new SPFieldMultiLineText(this, internalName, title)
                : new SPField(this, internalName, title, type);
            fields.Add(field);
            return field;
        }

        internal void Remove(SPField field)
        {
            fields.Remove(field);
        }

        public IEnumerator<SPField> GetEnumerator() { return fields.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private SPWeb web;

        internal SPFieldCollection(SPWeb web)
        {
            this.web = web;
        }

        /// <summary>The web of the columns: the web's own, or the list's web.</summary>
        public SPWeb Web { get { return web ?? (List == null ? null : List.ParentWeb); } }

        /// <summary>A collection of columns that belong elsewhere (a content type's view of its list's columns).</summary>
        internal static SPFieldCollection Detached()
        {
            return new SPFieldCollection((SPList)null);
        }

        internal void AddExisting(SPField field)
        {
            fields.Add(field);
        }

        /// <summary>A column of the type (by name, e.g. "Text") that is not added yet; Add(SPField) adds it.</summary>
        public SPField CreateNewField(string typeName, string displayName)
        {
            SPFieldType type = (SPFieldType)Enum.Parse(typeof(SPFieldType), typeName, true);
            SPField field = Create(XmlConvert.EncodeLocalName(displayName), displayName, type);
            fields.Remove(field);
            return field;
        }

        public string Add(SPField field)
        {
            if (ContainsField(field.InternalName) || ContainsField(field.Title))
                throw new SPException("A duplicate field name \"" + field.InternalName + "\" was found.");
            fields.Add(field);
            return field.InternalName;
        }

        public void Delete(string strName)
        {
            fields.Remove(this[strName]);
        }

        /// <summary>Adds the column the Field element describes; with addToDefaultView it shows in the list's default view.</summary>
        public string AddFieldAsXml(string strSchemaXml, bool addToDefaultView, SPAddFieldOptions op)
        {
            // The op argument is ignored here, so the Name attribute, when given, always becomes
            // the internal name. In SharePoint, the options decide this, and without
            // AddFieldInternalNameHint the internal name comes from DisplayName.
            string name = AddFieldAsXml(strSchemaXml);
            if (addToDefaultView && List != null)
                List.DefaultView.ViewFields.Add(name);
            return name;
        }
    }
}
