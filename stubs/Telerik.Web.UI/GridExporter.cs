// Part of the Telerik.Web.UI stand-in (Telerik UI for ASP.NET AJAX): exports a grid table's header and data rows
// as an Excel HTML sheet, an ExcelML workbook, a cell structure written as an HTML sheet (for the binary
// format), a Word HTML document, CSV, or the HTML a PDF is made from, raising the grid's export events, and
// sends the file as the response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI.ExportInfrastructure;

namespace Telerik.Web.UI
{
    internal class GridExporter
    {
        private readonly GridTableView view;
        private readonly RadGrid grid;

        public GridExporter(GridTableView view)
        {
            this.view = view;
            this.grid = view.OwnerGrid;
        }

        private GridExportSettings Settings { get { return grid != null ? grid.ExportSettings : new GridExportSettings(); } }

        private void PrepareRows()
        {
            if (grid != null && Settings.IgnorePaging && view.AllowPaging)
            {
                view.AllowPaging = false;
                grid.Rebind();
            }
        }

        private GridColumn[] Columns
        {
            get { return view.RenderColumns.Where(c => c.Visible && c.Display && !(c is GridClientSelectColumn && Settings.HideStructureColumns)).ToArray(); }
        }

        private static string CellText(TableCell cell)
        {
            if (cell.Controls.Count == 0)
            {
                return cell.Text == "&nbsp;" ? "" : cell.Text;
            }
            StringWriter text = new StringWriter();
            using (HtmlTextWriter writer = new HtmlTextWriter(text))
            {
                foreach (Control control in cell.Controls)
                {
                    control.RenderControl(writer);
                }
            }
            return text.ToString();
        }

        private string TableHtml(bool raiseCellFormatting)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<table style=\"width:100%;table-layout:auto;\"><colgroup>");
            foreach (GridColumn column in Columns)
            {
                html.Append("<col />");
            }
            html.Append("</colgroup><thead><tr>");
            foreach (GridColumn column in Columns)
            {
                html.Append("<th scope=\"col\">").Append(HttpUtility.HtmlEncode(column.HeaderText ?? "")).Append("</th>");
            }
            html.Append("</tr></thead><tbody>");
            foreach (GridDataItem item in view.Items)
            {
                html.Append("<tr>");
                foreach (GridColumn column in Columns)
                {
                    TableCell cell = item[column.UniqueName];
                    if (raiseCellFormatting && grid != null)
                    {
                        grid.RaiseExportCellFormatting(new ExportCellFormattingEventArgs(cell, column));
                    }
                    string style = cell.Style.Value;
                    string rowStyle = item.Style.Value;
                    string css = (rowStyle ?? "") + (style ?? "");
                    html.Append(css.Length > 0 ? "<td style=\"" + HttpUtility.HtmlAttributeEncode(css) + "\">" : "<td>");
                    html.Append(CellText(cell)).Append("</td>");
                }
                html.Append("</tr>");
            }
            html.Append("</tbody></table>");
            return html.ToString();
        }

        private string HtmlDocument(ExportType type, string officeNamespace)
        {
            string table = TableHtml(true);
            GridHTMLExportingEventArgs styles = new GridHTMLExportingEventArgs(type);
            if (grid != null) grid.RaiseHtmlExporting(styles);
            return "<html xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:x=\"" + officeNamespace + "\">"
                + "<head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><style>" + styles.Styles + "</style></head><body>"
                + table + "</body></html>";
        }

        public void ExportToExcel()
        {
            PrepareRows();
            GridExcelSettings excel = Settings.Excel;
            string output;
            string contentType = "application/vnd.ms-excel";
            switch (excel.Format)
            {
                case GridExcelExportFormat.ExcelML:
                    output = ExcelML();
                    break;
                // The Biff case builds an HTML sheet from the cell structure and sends it with an
                // xls extension, whereas Telerik's Biff format writes a binary Excel workbook.
                case GridExcelExportFormat.Biff:
                    output = Biff();
                    break;
                default:
                    output = HtmlDocument(ExportType.Excel, "urn:schemas-microsoft-com:office:excel");
                    break;
            }
            Send(ExportType.Excel, output, contentType, string.IsNullOrEmpty(excel.FileExtension) ? "xls" : excel.FileExtension);
        }

        public void ExportToWord()
        {
            PrepareRows();
            Send(ExportType.Word, HtmlDocument(ExportType.Word, "urn:schemas-microsoft-com:office:word"), "application/msword", "doc");
        }

        public void ExportToCsv()
        {
            PrepareRows();
            GridCsvSettings csv = Settings.Csv;
            StringBuilder text = new StringBuilder();
            text.Append(string.Join(csv.ColumnDelimiter, Columns.Select(c => Quote(c.HeaderText)))).Append(csv.RowDelimiter);
            foreach (GridDataItem item in view.Items)
            {
                text.Append(string.Join(csv.ColumnDelimiter, Columns.Select(c => Quote(HttpUtility.HtmlDecode(CellText(item[c.UniqueName])))))).Append(csv.RowDelimiter);
            }
            Send(ExportType.Csv, text.ToString(), "text/csv", csv.FileExtension);
        }

        /// <summary>No PDF renderer is at hand: the page gets the prepared HTML the PDF would be printed from.</summary>
        public void ExportToPdf()
        {
            PrepareRows();
            GridPdfExportingArgs args = new GridPdfExportingArgs(TableHtml(true));
            if (grid != null) grid.RaisePdfExporting(args);
            GridPdfSettings pdf = Settings.Pdf;
            string page = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /></head><body>"
                + "<div>" + pdf.PageHeader.LeftCell.Text + pdf.PageHeader.MiddleCell.Text + pdf.PageHeader.RightCell.Text + "</div>"
                + args.RawHTML
                + "<div>" + pdf.PageFooter.LeftCell.Text + pdf.PageFooter.MiddleCell.Text + pdf.PageFooter.RightCell.Text + "</div></body></html>";
            Send(ExportType.Pdf, page, "text/html", "html");
        }

        private static string Quote(string value)
        {
            value = value ?? "";
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        private string Biff()
        {
            ExportStructure structure = new ExportStructure();
            ExportInfrastructure.Table table = new ExportInfrastructure.Table();
            structure.Tables.Add(table);
            GridColumn[] columns = Columns;
            for (int c = 0; c < columns.Length; c++)
            {
                table.Cells[c + 1, 1].Value = columns[c].HeaderText;
            }
            int row = 2;
            foreach (GridDataItem item in view.Items)
            {
                for (int c = 0; c < columns.Length; c++)
                {
                    table.Cells[c + 1, row].Value = HttpUtility.HtmlDecode(CellText(item[columns[c].UniqueName]));
                }
                row++;
            }
            if (grid != null) grid.RaiseBiffExporting(new GridBiffExportingEventArgs(structure));
            StringBuilder html = new StringBuilder("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /></head><body>");
            foreach (ExportInfrastructure.Table t in structure.Tables)
            {
                html.Append(t.ToHtml());
            }
            return html.Append("</body></html>").ToString();
        }

        private string ExcelML()
        {
            GridExcelBuilder.WorkBookElement book = new GridExcelBuilder.WorkBookElement();
            foreach (string id in new[] { "headerStyle", "itemStyle", "alternatingItemStyle" })
            {
                book.Styles.Add(new GridExcelBuilder.StyleElement(id));
            }
            if (grid != null) grid.RaiseExcelMLExportStylesCreated(new GridExcelBuilder.GridExportExcelMLStyleCreatedArgs(book.Styles));
            GridExcelBuilder.WorksheetElement sheet = new GridExcelBuilder.WorksheetElement { Name = Settings.Excel.WorksheetName ?? Settings.FileName };
            book.Worksheets.Add(sheet);
            GridColumn[] columns = Columns;
            foreach (GridColumn column in columns)
            {
                sheet.Table.Columns.Add(new GridExcelBuilder.ColumnElement());
            }
            GridExcelBuilder.RowElement header = new GridExcelBuilder.RowElement();
            foreach (GridColumn column in columns)
            {
                GridExcelBuilder.CellElement cell = new GridExcelBuilder.CellElement { StyleValue = "headerStyle" };
                cell.Data.DataItem = column.HeaderText;
                header.Cells.Add(cell);
            }
            sheet.Table.Rows.Add(header);
            sheet.AutoFilter.Range = "R1C1:R1C" + Math.Max(1, columns.Length);
            if (grid != null) grid.RaiseExcelMLExportRowCreated(new GridExcelBuilder.GridExportExcelMLRowCreatedArgs(GridExcelBuilder.GridExportExcelMLRowType.HeaderRow, header, sheet));
            foreach (GridDataItem item in view.Items)
            {
                GridExcelBuilder.RowElement row = new GridExcelBuilder.RowElement();
                foreach (GridColumn column in columns)
                {
                    GridExcelBuilder.CellElement cell = new GridExcelBuilder.CellElement { StyleValue = item.ItemType == GridItemType.AlternatingItem ? "alternatingItemStyle" : "itemStyle" };
                    // Cell DataType is never set here, so ToXml writes every data cell as a
                    // String, whereas Telerik's ExcelML export types cells by the column's data
                    // type.
                    cell.Data.DataItem = HttpUtility.HtmlDecode(CellText(item[column.UniqueName]));
                    row.Cells.Add(cell);
                }
                sheet.Table.Rows.Add(row);
                if (grid != null) grid.RaiseExcelMLExportRowCreated(new GridExcelBuilder.GridExportExcelMLRowCreatedArgs(GridExcelBuilder.GridExportExcelMLRowType.DataRow, row, sheet));
            }
            if (grid != null) grid.RaiseExcelMLWorkBookCreated(new GridExcelBuilder.GridExcelMLWorkBookCreatedEventArgs(book));
            return book.ToXml();
        }

        private void Send(ExportType type, string output, string contentType, string extension)
        {
            GridExportingArgs args = new GridExportingArgs(type, output);
            if (grid != null) grid.RaiseGridExporting(args);
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = contentType;
            response.ContentEncoding = Encoding.UTF8;
            response.AddHeader("Content-Disposition", "attachment; filename=\"" + Settings.FileName + "." + extension + "\"");
            response.Write(args.ExportOutput);
            response.End();
        }
    }
}
