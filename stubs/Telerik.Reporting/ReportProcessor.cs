// Stand-in for Telerik.Reporting.ReportProcessor (Telerik Reporting): renders a report: it runs the report's NeedDataSource, then writes its title, parameters and the rows of its data source and of its data items as an HTML document (HTML, HTML5, MHTML), an HTML sheet Excel opens (XLS, XLSX), CSV, or a plain text PDF (PDF).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;

namespace Telerik.Reporting
{
    public class ReportProcessor
    {
        /// <summary>
        /// deviceInfo is ignored here, while Telerik reads rendering options from it.
        /// </summary>
        public RenderingResult RenderReport(string format, ReportSource reportSource, Hashtable deviceInfo)
        {
            Report report = reportSource.GetReport();
            if (report == null)
            {
                throw new ArgumentException("The report source holds no report.", "reportSource");
            }
            foreach (Parameter value in reportSource.Parameters)
            {
                ReportParameter parameter = report.ReportParameters[value.Name];
                if (parameter != null) parameter.Value = value.Value;
                else report.ReportParameters.Add(new ReportParameter(value.Name, ReportParameterType.String, value.Value));
            }
            Processing.Report processing = new Processing.Report(report);
            report.RaiseNeedDataSource(processing);
            List<KeyValuePair<string, DataTable>> tables = ReportTables(report, processing);
            string name = string.IsNullOrEmpty(report.DocumentName) ? report.Name : report.DocumentName;
            // Every format gets the same content: the report name, parameter values and data rows
            // as tables. Telerik renders the report's laid-out items instead.
            switch ((format ?? "").ToUpperInvariant())
            {
                case "PDF":
                    // The PDF holds plain text lines with no layout.
                    return new RenderingResult(PdfText.Write(TextLines(report, tables)), "application/pdf", "pdf", name);
                case "XLS":
                case "XLSX":
                    // XLSX gets the same HTML sheet as XLS, with an xls extension, unlike Telerik,
                    // which writes an Open XML workbook.
                    return new RenderingResult(Encoding.UTF8.GetBytes(Html(report, tables)), "application/vnd.ms-excel", "xls", name);
                case "CSV":
                    return new RenderingResult(Encoding.UTF8.GetBytes(Csv(tables)), "text/csv", "csv", name);
                case "HTML":
                case "HTML5":
                // MHTML gets plain HTML here, not the MIME archive Telerik writes.
                case "MHTML":
                    return new RenderingResult(Encoding.UTF8.GetBytes(Html(report, tables)), "text/html", "html", name);
                default:
                    throw new NotSupportedException("Rendering format '" + format + "' is not available.");
            }
        }

        internal static List<KeyValuePair<string, DataTable>> ReportTables(Report report, Processing.Report processing)
        {
            List<KeyValuePair<string, DataTable>> tables = new List<KeyValuePair<string, DataTable>>();
            Add(tables, report.Name, processing.DataSource ?? report.DataSource);
            foreach (ReportItemBase item in report.Items.Find(typeof(DataItem), true))
            {
                Add(tables, item.Name, ((DataItem)item).DataSource);
            }
            foreach (ReportItemBase item in report.Items.Find(typeof(SubReport), true))
            {
                SubReport subReport = (SubReport)item;
                Report inner = subReport.ReportSource == null ? null : subReport.ReportSource.GetReport();
                if (inner == null) continue;
                Processing.Report innerProcessing = new Processing.Report(inner);
                subReport.RaiseNeedDataSource(new Processing.SubReport(subReport, processing, innerProcessing));
                tables.AddRange(ReportTables(inner, innerProcessing));
            }
            return tables;
        }

        private static void Add(List<KeyValuePair<string, DataTable>> tables, string name, object source)
        {
            DataTable table = source is ObjectDataSource ? ((ObjectDataSource)source).ToTable() : source as DataTable;
            if (table == null && source is DataSet && ((DataSet)source).Tables.Count > 0) table = ((DataSet)source).Tables[0];
            if (table != null) tables.Add(new KeyValuePair<string, DataTable>(name ?? table.TableName, table));
        }

        internal static string Html(Report report, List<KeyValuePair<string, DataTable>> tables)
        {
            StringBuilder html = new StringBuilder("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /></head><body>");
            html.Append(HtmlFragment(report, tables));
            return html.Append("</body></html>").ToString();
        }

        internal static string HtmlFragment(Report report, List<KeyValuePair<string, DataTable>> tables)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<h1>").Append(HttpUtility.HtmlEncode(report.Name ?? "")).Append("</h1>");
            if (report.ReportParameters.Count > 0)
            {
                html.Append("<dl class=\"parameters\">");
                foreach (ReportParameter p in report.ReportParameters)
                {
                    html.Append("<dt>").Append(HttpUtility.HtmlEncode(p.Text ?? p.Name)).Append("</dt><dd>").Append(HttpUtility.HtmlEncode(Convert.ToString(p.Value))).Append("</dd>");
                }
                html.Append("</dl>");
            }
            foreach (KeyValuePair<string, DataTable> table in tables)
            {
                html.Append("<table border=\"1\"><caption>").Append(HttpUtility.HtmlEncode(table.Key)).Append("</caption><thead><tr>");
                foreach (DataColumn column in table.Value.Columns) html.Append("<th>").Append(HttpUtility.HtmlEncode(column.ColumnName)).Append("</th>");
                html.Append("</tr></thead><tbody>");
                foreach (DataRow row in table.Value.Rows)
                {
                    html.Append("<tr>");
                    foreach (DataColumn column in table.Value.Columns) html.Append("<td>").Append(HttpUtility.HtmlEncode(Convert.ToString(row[column]))).Append("</td>");
                    html.Append("</tr>");
                }
                html.Append("</tbody></table>");
            }
            return html.ToString();
        }

        private static string Csv(List<KeyValuePair<string, DataTable>> tables)
        {
            StringBuilder csv = new StringBuilder();
            foreach (KeyValuePair<string, DataTable> table in tables)
            {
                csv.AppendLine(string.Join(",", table.Value.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName))));
                foreach (DataRow row in table.Value.Rows) csv.AppendLine(string.Join(",", row.ItemArray.Select(v => Quote(Convert.ToString(v)))));
            }
            return csv.ToString();
        }

        private static string Quote(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
        }

        private static List<string> TextLines(Report report, List<KeyValuePair<string, DataTable>> tables)
        {
            List<string> lines = new List<string> { report.Name ?? "" };
            foreach (ReportParameter p in report.ReportParameters) lines.Add((p.Text ?? p.Name) + ": " + Convert.ToString(p.Value));
            foreach (KeyValuePair<string, DataTable> table in tables)
            {
                lines.Add("");
                lines.Add(table.Key);
                lines.Add(string.Join(" | ", table.Value.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in table.Value.Rows) lines.Add(string.Join(" | ", row.ItemArray.Select(v => Convert.ToString(v))));
            }
            return lines;
        }
    }
}
