// Stand-in for Telerik.Web.UI.GridExcelBuilder (Telerik UI for ASP.NET AJAX): the SpreadsheetML (ExcelML) model of a grid's Excel export: workbook, worksheets, rows, cells and styles, with the events that let a page restyle them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;

namespace Telerik.Web.UI
{
    public static class GridExcelBuilder
    {
        public delegate void GridExcelMLExportStylesCreatedEventHandler(object sender, GridExportExcelMLStyleCreatedArgs e);
        public delegate void GridExcelMLExportRowCreatedEventHandler(object sender, GridExportExcelMLRowCreatedArgs e);

        public enum GridExportExcelMLRowType { HeaderRow, DataRow, FooterRow, GroupHeaderRow }
        public enum PositionType { NotSet = 0, Left = 1, Top = 2, Right = 3, Bottom = 4 }
        public enum LineStyle { None, Continuous, Dash, Dot, DashDot, Double }
        public enum InteriorPatternType { None, Solid, Gray75, Gray50, Gray25 }

        public class XmlAttributes : Dictionary<string, string>
        {
            public bool Contains(string name) { return ContainsKey(name); }

            internal void WriteTo(XmlWriter writer)
            {
                foreach (KeyValuePair<string, string> attribute in this)
                {
                    string[] parts = attribute.Key.Split(':');
                    if (parts.Length == 2)
                        writer.WriteAttributeString(parts[0], parts[1], parts[0] == "x" ? NsX : NsSs, attribute.Value);
                    else
                        writer.WriteAttributeString(attribute.Key, attribute.Value);
                }
            }
        }

        internal const string NsSs = "urn:schemas-microsoft-com:office:spreadsheet";
        internal const string NsX = "urn:schemas-microsoft-com:office:excel";

        public class DataElement
        {
            public object DataItem { get; set; }
            public string DataType { get; set; }
        }

        public class CellElement
        {
            private readonly DataElement data = new DataElement();
            private readonly XmlAttributes attributes = new XmlAttributes();
            public DataElement Data { get { return data; } }
            public string StyleValue { get; set; }
            public XmlAttributes Attributes { get { return attributes; } }
        }

        public class RowElement
        {
            private readonly List<CellElement> cells = new List<CellElement>();
            private readonly XmlAttributes attributes = new XmlAttributes();
            public List<CellElement> Cells { get { return cells; } }
            public XmlAttributes Attributes { get { return attributes; } }
        }

        public class ColumnElement
        {
            private readonly XmlAttributes attributes = new XmlAttributes();
            public XmlAttributes Attributes { get { return attributes; } }
        }

        public class TableElement
        {
            private readonly List<RowElement> rows = new List<RowElement>();
            private readonly List<ColumnElement> columns = new List<ColumnElement>();
            private readonly XmlAttributes attributes = new XmlAttributes();
            public List<RowElement> Rows { get { return rows; } }
            public List<ColumnElement> Columns { get { return columns; } }
            public XmlAttributes Attributes { get { return attributes; } }
        }

        public class AutoFilterElement
        {
            public string Range { get; set; }
        }

        public class WorksheetElement
        {
            private readonly TableElement table = new TableElement();
            private readonly AutoFilterElement autoFilter = new AutoFilterElement();
            public string Name { get; set; }
            public TableElement Table { get { return table; } }
            public AutoFilterElement AutoFilter { get { return autoFilter; } }
        }

        public class InteriorStyleElement
        {
            public InteriorPatternType Pattern { get; set; }
            public Color Color { get; set; }
        }

        public class AlignmentStyleElement
        {
            private readonly XmlAttributes attributes = new XmlAttributes();
            public XmlAttributes Attributes { get { return attributes; } }
        }

        public class BorderStyles
        {
            public PositionType PositionType { get; set; }
            public Color Color { get; set; }
            public LineStyle LineStyle { get; set; }
            public int Weight { get; set; }
        }

        public class BorderStylesCollection : List<BorderStyles>
        {
        }

        public class StyleElement
        {
            private readonly InteriorStyleElement interiorStyle = new InteriorStyleElement();
            private readonly AlignmentStyleElement alignment = new AlignmentStyleElement();
            private readonly BorderStylesCollection borders = new BorderStylesCollection();

            public StyleElement(string id)
            {
                Id = id;
            }

            public string Id { get; set; }
            public InteriorStyleElement InteriorStyle { get { return interiorStyle; } }
            public AlignmentStyleElement AlignmentElement { get { return alignment; } }
            public BorderStylesCollection Borders { get { return borders; } }
            public string NumberFormat { get; set; }
        }

        public class WorkBookElement
        {
            private readonly List<WorksheetElement> worksheets = new List<WorksheetElement>();
            private readonly List<StyleElement> styles = new List<StyleElement>();
            public List<WorksheetElement> Worksheets { get { return worksheets; } }
            public List<StyleElement> Styles { get { return styles; } }

            /// <summary>Writes the workbook as a SpreadsheetML document.</summary>
            public string ToXml()
            {
                StringBuilder text = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(new StringWriter(text), new XmlWriterSettings { Indent = true }))
                {
                    writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                    writer.WriteStartElement("Workbook", NsSs);
                    writer.WriteAttributeString("xmlns", "ss", null, NsSs);
                    writer.WriteAttributeString("xmlns", "x", null, NsX);
                    writer.WriteStartElement("Styles", NsSs);
                    foreach (StyleElement style in styles)
                    {
                        writer.WriteStartElement("Style", NsSs);
                        writer.WriteAttributeString("ss", "ID", NsSs, style.Id);
                        writer.WriteStartElement("Alignment", NsSs);
                        style.AlignmentElement.Attributes.WriteTo(writer);
                        writer.WriteEndElement();
                        writer.WriteStartElement("Borders", NsSs);
                        foreach (BorderStyles border in style.Borders)
                        {
                            writer.WriteStartElement("Border", NsSs);
                            writer.WriteAttributeString("ss", "Position", NsSs, border.PositionType.ToString());
                            writer.WriteAttributeString("ss", "LineStyle", NsSs, border.LineStyle.ToString());
                            writer.WriteAttributeString("ss", "Weight", NsSs, border.Weight.ToString());
                            writer.WriteAttributeString("ss", "Color", NsSs, ColorTranslator.ToHtml(border.Color));
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        if (style.InteriorStyle.Pattern != InteriorPatternType.None)
                        {
                            writer.WriteStartElement("Interior", NsSs);
                            writer.WriteAttributeString("ss", "Color", NsSs, ColorTranslator.ToHtml(style.InteriorStyle.Color));
                            writer.WriteAttributeString("ss", "Pattern", NsSs, style.InteriorStyle.Pattern.ToString());
                            writer.WriteEndElement();
                        }
                        if (!string.IsNullOrEmpty(style.NumberFormat))
                        {
                            writer.WriteStartElement("NumberFormat", NsSs);
                            writer.WriteAttributeString("ss", "Format", NsSs, style.NumberFormat);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    foreach (WorksheetElement sheet in worksheets)
                    {
                        writer.WriteStartElement("Worksheet", NsSs);
                        writer.WriteAttributeString("ss", "Name", NsSs, sheet.Name ?? "Sheet1");
                        writer.WriteStartElement("Table", NsSs);
                        sheet.Table.Attributes.WriteTo(writer);
                        foreach (ColumnElement column in sheet.Table.Columns)
                        {
                            writer.WriteStartElement("Column", NsSs);
                            column.Attributes.WriteTo(writer);
                            writer.WriteEndElement();
                        }
                        foreach (RowElement row in sheet.Table.Rows)
                        {
                            writer.WriteStartElement("Row", NsSs);
                            row.Attributes.WriteTo(writer);
                            foreach (CellElement cell in row.Cells)
                            {
                                writer.WriteStartElement("Cell", NsSs);
                                if (!string.IsNullOrEmpty(cell.StyleValue)) writer.WriteAttributeString("ss", "StyleID", NsSs, cell.StyleValue);
                                cell.Attributes.WriteTo(writer);
                                writer.WriteStartElement("Data", NsSs);
                                writer.WriteAttributeString("ss", "Type", NsSs, cell.Data.DataType ?? "String");
                                writer.WriteString(Convert.ToString(cell.Data.DataItem));
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        if (!string.IsNullOrEmpty(sheet.AutoFilter.Range))
                        {
                            writer.WriteStartElement("AutoFilter", NsX);
                            writer.WriteAttributeString("x", "Range", NsX, sheet.AutoFilter.Range);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                return text.ToString();
            }
        }

        public class GridExportExcelMLStyleCreatedArgs : EventArgs
        {
            public GridExportExcelMLStyleCreatedArgs(List<StyleElement> styles) { Styles = styles; }
            public List<StyleElement> Styles { get; private set; }
        }

        public class GridExportExcelMLRowCreatedArgs : EventArgs
        {
            public GridExportExcelMLRowCreatedArgs(GridExportExcelMLRowType rowType, RowElement row, WorksheetElement worksheet)
            {
                RowType = rowType;
                Row = row;
                Worksheet = worksheet;
            }

            public GridExportExcelMLRowType RowType { get; private set; }
            public RowElement Row { get; private set; }
            public WorksheetElement Worksheet { get; private set; }
        }

        public class GridExcelMLWorkBookCreatedEventArgs : EventArgs
        {
            public GridExcelMLWorkBookCreatedEventArgs(WorkBookElement workBook) { WorkBook = workBook; }
            public WorkBookElement WorkBook { get; private set; }
        }
    }
}
