// Stand-in for Microsoft.SharePoint.SPField: a list column with its internal name, display name
// (Title) and type. Values set on items are kept in the column's type (text, number, date, yes/no).
using System;
using System.Collections.Specialized;
using System.Globalization;

namespace Microsoft.SharePoint
{
    public class SPField
    {
        private readonly StringCollection choices = new StringCollection();

        internal SPField(SPFieldCollection fields, string internalName, string title, SPFieldType type)
        {
            ParentFields = fields;
            InternalName = internalName;
            Title = title;
            Type = type;
            Id = SPBuiltInFieldId.IdOf(internalName);
            Description = "";
        }

        public Guid Id { get; internal set; }
        public string InternalName { get; private set; }
        public string StaticName { get { return InternalName; } }
        public string Title { get; set; }
        public string Description { get; set; }
        public SPFieldType Type { get; private set; }
        public string TypeAsString { get { return Type.ToString(); } }

        /// <summary>The type of the values the column stores.</summary>
        public virtual Type FieldValueType
        {
            get
            {
                switch (Type)
                {
                    case SPFieldType.Integer:
                    case SPFieldType.Counter: return typeof(int);
                    case SPFieldType.Number:
                    case SPFieldType.Currency: return typeof(double);
                    case SPFieldType.Boolean: return typeof(bool);
                    case SPFieldType.DateTime: return typeof(DateTime);
                    default: return typeof(string);
                }
            }
        }
        public bool Required { get; set; }
        public bool Hidden { get; set; }
        public bool ReadOnlyField { get; set; }
        public string DefaultValue { get; set; }
        public StringCollection Choices { get { return choices; } }
        public SPList ParentList { get { return ParentFields.List; } }
        internal SPFieldCollection ParentFields { get; private set; }

        /// <summary>The value the column stores for the given text.</summary>
        public virtual object GetFieldValue(string value)
        {
            return Convert(value);
        }

        internal object Convert(object value)
        {
            if (value == null) return null;
            string text = value as string;
            if (text != null && text.Length == 0 && Type != SPFieldType.Text && Type != SPFieldType.Note && Type != SPFieldType.Choice)
                return null;
            switch (Type)
            {
                case SPFieldType.Integer:
                case SPFieldType.Counter:
                    return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case SPFieldType.Number:
                case SPFieldType.Currency:
                    return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case SPFieldType.Boolean:
                    if (text != null) return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "yes", StringComparison.OrdinalIgnoreCase);
                    return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case SPFieldType.DateTime:
                    return text != null ? DateTime.Parse(text, CultureInfo.InvariantCulture) : System.Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                case SPFieldType.Text:
                case SPFieldType.Note:
                case SPFieldType.Choice:
                case SPFieldType.URL:
                case SPFieldType.User:
                case SPFieldType.Lookup:
                case SPFieldType.MultiChoice:
                    return value.ToString();
                default:
                    return value;
            }
        }

        /// <summary>
        /// Empty: settings take effect as soon as they are set, while SharePoint saves a field's
        /// changes to the database only on Update.
        /// </summary>
        public void Update()
        {
        }

        public void Delete()
        {
            // Removes the column even when AllowDeletion is false or Sealed is set; SharePoint
            // refuses to delete such a column.
            ParentFields.Remove(this);
        }

        public bool? AllowDeletion { get; set; } = true;
        public string SourceId { get; set; } = "";
        public bool? ShowInListSettings { get; set; } = true;
        public bool Reorderable { get; set; } = true;
        public string TypeShortDescription { get { return TypeAsString; } }
        public bool Sealed { get; set; }

        /// <summary>The column's definition as a Field element.</summary>
        public string SchemaXml
        {
            get
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                System.Xml.XmlElement e = doc.CreateElement("Field");
                e.SetAttribute("ID", Id.ToString("B"));
                e.SetAttribute("Type", TypeAsString);
                e.SetAttribute("Name", InternalName);
                e.SetAttribute("StaticName", StaticName);
                e.SetAttribute("DisplayName", Title);
                e.SetAttribute("Required", Required ? "TRUE" : "FALSE");
                if (Hidden) e.SetAttribute("Hidden", "TRUE");
                if (Sealed) e.SetAttribute("Sealed", "TRUE");
                return e.OuterXml;
            }
            set
            {
                // Only DisplayName, Required, Hidden and Sealed are read from the new schema,
                // while SharePoint applies the whole Field element.
                System.Xml.XmlElement e = new System.Xml.XmlDocument() { InnerXml = value }.DocumentElement;
                if (e.HasAttribute("DisplayName")) Title = e.GetAttribute("DisplayName");
                if (e.HasAttribute("Required")) Required = string.Equals(e.GetAttribute("Required"), "TRUE", StringComparison.OrdinalIgnoreCase);
                if (e.HasAttribute("Hidden")) Hidden = string.Equals(e.GetAttribute("Hidden"), "TRUE", StringComparison.OrdinalIgnoreCase);
                if (e.HasAttribute("Sealed")) Sealed = string.Equals(e.GetAttribute("Sealed"), "TRUE", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>The field keeps its changes as they are made, so there is nothing to push to the lists that use it.</summary>
        public void Update(bool pushChangesToLists)
        {
            Update();
        }

        /// <summary>A value of this column as text.</summary>
        public virtual string GetFieldValueAsText(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }
    }
}
