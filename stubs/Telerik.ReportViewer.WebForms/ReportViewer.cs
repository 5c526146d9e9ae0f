// Stand-in for Telerik.ReportViewer.WebForms.ReportViewer (the Telerik Reporting WebForms viewer): the report viewer, built on ASP.NET's WebControl: RefreshReport renders the report of ReportSource (through the reporting engine's HTML rendering) and the viewer shows that document in its block.
using System;
using System.Collections;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Reporting;

namespace Telerik.ReportViewer.WebForms
{
    public class ReportViewer : WebControl
    {
        public ReportViewer()
            : base(HtmlTextWriterTag.Div)
        {
            ShowNavigationGroup = true;
            ShowHistoryButtons = true;
            ShowRefreshButton = true;
            ShowExportGroup = true;
            ShowPrintButton = true;
        }

        public ReportSource ReportSource { get; set; }
        public ViewMode ViewMode { get; set; }
        /// <summary>
        /// Stored only: this stub draws no toolbar, so these flags and Skin change nothing.
        /// Telerik's viewer shows or hides its toolbar parts by them.
        /// </summary>
        public bool ShowNavigationGroup { get; set; }
        public bool ShowHistoryButtons { get; set; }
        public bool ShowRefreshButton { get; set; }
        public bool ShowExportGroup { get; set; }
        public bool ShowPrintButton { get; set; }
        public bool ShowParametersButton { get; set; }
        public bool ShowDocumentMapButton { get; set; }
        public bool ShowZoomSelect { get; set; }
        public string Skin { get; set; }

        /// <summary>The HTML body of the report last rendered.</summary>
        protected string RenderedReport
        {
            get { return (string)ViewState["RenderedReport"] ?? ""; }
            set { ViewState["RenderedReport"] = value; }
        }

        public void RefreshReport()
        {
            if (ReportSource == null)
            {
                RenderedReport = "";
                return;
            }
            RenderingResult result = new ReportProcessor().RenderReport("HTML", ReportSource, new Hashtable());
            string html = Encoding.UTF8.GetString(result.DocumentBytes);
            int start = html.IndexOf("<body>", StringComparison.OrdinalIgnoreCase);
            int end = html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
            RenderedReport = start >= 0 && end > start ? html.Substring(start + 6, end - start - 6) : html;
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, ("ReportViewer " + (ViewMode == ViewMode.PrintPreview ? "PrintPreview " : "") + CssClass).Trim());
            string css = CssClass;
            CssClass = "";
            base.AddAttributesToRender(writer);
            CssClass = css;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Writes the report body inline. Telerik's viewer shows the report page by page
            // through its own client interface.
            writer.Write(RenderedReport);
        }
    }
}
