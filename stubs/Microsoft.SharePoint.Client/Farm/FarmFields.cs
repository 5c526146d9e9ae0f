// Part of the client object model stand-in: adds a column to a farm list from its schema XML (a Field element:
// Type, DisplayName, Name, Required, Default, CHOICES). The internal name comes from the display name, or from
// Name when the caller asks for AddFieldInternalNameHint.
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint;

namespace Microsoft.SharePoint.Client
{
    internal static class FarmFields
    {
        public static SPField AddAsXml(SPFieldCollection fields, string schemaXml, AddFieldOptions options)
        {
            XElement schema = XElement.Parse(schemaXml);
            string displayName = (string)schema.Attribute("DisplayName") ?? (string)schema.Attribute("Name");
            string name = (options & AddFieldOptions.AddFieldInternalNameHint) != 0 && schema.Attribute("Name") != null ? (string)schema.Attribute("Name") : displayName;
            SPFieldType type = (SPFieldType)Enum.Parse(typeof(SPFieldType), (string)schema.Attribute("Type") ?? "Text", true);
            string internalName = fields.Add(name, type, string.Equals((string)schema.Attribute("Required"), "TRUE", StringComparison.OrdinalIgnoreCase));
            SPField field = fields.GetFieldByInternalName(internalName);
            field.Title = displayName;
            XElement defaultValue = schema.Element("Default");
            if (defaultValue != null)
                field.DefaultValue = defaultValue.Value;
            XElement choices = schema.Element("CHOICES");
            if (choices != null)
                foreach (XElement choice in choices.Elements("CHOICE"))
                    field.Choices.Add(choice.Value);
            field.Update();
            return field;
        }
    }
}
