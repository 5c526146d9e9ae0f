// Stand-in for Telerik.Reporting.XmlSerialization.ReportXmlSerializer (Telerik Reporting): reads a report definition file (.trdx XML): the root element becomes a Report or SubReport, elements under Items become layout items by their element name (Crosstab, Table, TextBox, SubReport, other names a plain item), ReportParameter elements become parameters and an ObjectDataSource named by a DataSource attribute becomes that item's data source.
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Telerik.Reporting.XmlSerialization
{
    public class ReportXmlSerializer
    {
        public object Deserialize(XmlReader reader)
        {
            XDocument document = XDocument.Load(reader);
            return Read(document.Root, document.Root);
        }

        public object Deserialize(Stream stream)
        {
            using (XmlReader reader = XmlReader.Create(stream)) return Deserialize(reader);
        }

        public object Deserialize(TextReader textReader)
        {
            using (XmlReader reader = XmlReader.Create(textReader)) return Deserialize(reader);
        }

        public object Deserialize(string path)
        {
            using (XmlReader reader = XmlReader.Create(path)) return Deserialize(reader);
        }

        private static Telerik.Reporting.ReportItemBase Read(XElement element, XElement root)
        {
            Telerik.Reporting.ReportItemBase item;
            // Only these element names become their own types. Any other element becomes a plain
            // ReportItem and loses its own properties, unlike Telerik's serializer, which restores
            // each element's type.
            switch (element.Name.LocalName)
            {
                case "Report": item = new Telerik.Reporting.Report(); break;
                case "SubReport": item = new Telerik.Reporting.SubReport(); break;
                case "Crosstab": item = new Telerik.Reporting.Crosstab(); break;
                case "Table": item = new Telerik.Reporting.Table(); break;
                case "TextBox": item = new Telerik.Reporting.TextBox { Value = (string)element.Attribute("Value") }; break;
                default: item = new Telerik.Reporting.ReportItem(); break;
            }
            item.Name = (string)element.Attribute("Name");
            string dataSourceName = (string)element.Attribute("DataSource");
            if (!string.IsNullOrEmpty(dataSourceName))
            {
                // Only ObjectDataSource definitions are resolved. A DataSource naming any other
                // kind of source gets null here, where Telerik would build that source.
                XElement source = root.Descendants().FirstOrDefault(e => e.Name.LocalName == "ObjectDataSource" && (string)e.Attribute("Name") == dataSourceName);
                Telerik.Reporting.ObjectDataSource objectDataSource = source == null ? null : new Telerik.Reporting.ObjectDataSource { Name = dataSourceName, DataMember = (string)source.Attribute("DataMember") };
                if (item is Telerik.Reporting.Report) ((Telerik.Reporting.Report)item).DataSource = objectDataSource;
                if (item is Telerik.Reporting.DataItem) ((Telerik.Reporting.DataItem)item).DataSource = objectDataSource;
            }
            Telerik.Reporting.Report report = item as Telerik.Reporting.Report;
            if (report != null)
            {
                report.DocumentName = (string)element.Attribute("DocumentName");
                foreach (XElement p in element.Elements().Where(e => e.Name.LocalName == "ReportParameters").Elements().Where(e => e.Name.LocalName == "ReportParameter"))
                {
                    Telerik.Reporting.ReportParameterType type;
                    Enum.TryParse((string)p.Attribute("Type") ?? "String", out type);
                    report.ReportParameters.Add(new Telerik.Reporting.ReportParameter((string)p.Attribute("Name"), type, (string)p.Attribute("Value"))
                    {
                        Text = (string)p.Attribute("Text"),
                        Visible = string.Equals((string)p.Attribute("Visible"), "True", StringComparison.OrdinalIgnoreCase),
                    });
                }
            }
            foreach (XElement child in element.Elements().Where(e => e.Name.LocalName == "Items").Elements())
            {
                item.Items.Add(Read(child, root));
            }
            foreach (XElement section in element.Elements().Where(e => e.Name.LocalName.EndsWith("Section")))
            {
                foreach (XElement child in section.Elements().Where(e => e.Name.LocalName == "Items").Elements())
                {
                    item.Items.Add(Read(child, root));
                }
            }
            return item;
        }
    }
}
