// Stand-in for Telerik.Web.UI.RadHtmlChart (Telerik UI for ASP.NET AJAX): a chart built on ASP.NET's DataBoundControl: it reads the values of each series from the bound rows (DataFieldY, labels from the X axis DataLabelsField or NameField) and renders them as an HTML table, one row a category and one column a series.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadHtmlChart : DataBoundControl
    {
        private readonly PlotArea plotArea = new PlotArea();
        private readonly ChartTitle chartTitle = new ChartTitle();
        private List<object> rows = new List<object>();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public PlotArea PlotArea { get { return plotArea; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ChartTitle ChartTitle { get { return chartTitle; } }

        public string Skin { get; set; }
        public bool Transitions { get; set; }

        protected override void PerformDataBinding(IEnumerable data)
        {
            base.PerformDataBinding(data);
            rows = data == null ? new List<object>() : data.Cast<object>().ToList();
        }

        private static object Field(object row, string field)
        {
            if (string.IsNullOrEmpty(field)) return null;
            DataRowView view = row as DataRowView;
            if (view != null) return view.DataView.Table.Columns.Contains(field) ? view[field] : null;
            return DataBinder.GetPropertyValue(row, field);
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        /// <summary>
        /// Writes the data as a plain HTML table, with a row for each category and a column for
        /// each visible series, and ignores Skin and Transitions. Telerik's chart instead draws the
        /// series with client script and animates them when Transitions is on.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            List<SeriesBase> series = plotArea.Series.Where(s => s.Visible).ToList();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "RadHtmlChart");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            if (!string.IsNullOrEmpty(chartTitle.Text))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Caption);
                writer.WriteEncodedText(chartTitle.Text);
                writer.RenderEndTag();
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Thead);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            writer.RenderBeginTag(HtmlTextWriterTag.Th);
            writer.RenderEndTag();
            foreach (SeriesBase s in series)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.WriteEncodedText(s.Name ?? "");
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderBeginTag(HtmlTextWriterTag.Tbody);
            for (int r = 0; r < rows.Count; r++)
            {
                object row = rows[r];
                string label = plotArea.XAxis.Items.Count > r ? plotArea.XAxis.Items[r].LabelText
                    : Convert.ToString(Field(row, plotArea.XAxis.DataLabelsField) ?? series.Select(s => Field(row, s.NameField)).FirstOrDefault(v => v != null));
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.WriteEncodedText(string.IsNullOrEmpty(plotArea.XAxis.LabelsAppearance.DataFormatString) || !(Field(row, plotArea.XAxis.DataLabelsField) is IFormattable)
                    ? label ?? "" : string.Format(plotArea.XAxis.LabelsAppearance.DataFormatString, Field(row, plotArea.XAxis.DataLabelsField)));
                writer.RenderEndTag();
                foreach (SeriesBase s in series)
                {
                    object value = Field(row, s.DataFieldY);
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    writer.WriteEncodedText(value == null || value == DBNull.Value ? "" : (string.IsNullOrEmpty(s.TooltipsAppearance.DataFormatString) ? Convert.ToString(value) : string.Format(s.TooltipsAppearance.DataFormatString, value)));
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
    }
}
