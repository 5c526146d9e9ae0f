/*
 * Extends the Telerik RadGrid with settings kept in ViewState and with export handlers that
 * restyle and decorate Excel (BIFF, HTML, ExcelML), PDF and HTML output. The ExportTo methods fill
 * ExportSettings, set the IsExportPDF flag and then start the export. The grid then raises the
 * events wired in the constructor, and their handlers read the same ViewState values: column
 * widths, the caption row and the ExportTemplate header, title, parameters and message. When
 * UseDefaultTemplateExport is true, the BIFF, PDF and Excel HTML handlers finish by adding that
 * template around the data. CssClass falls back to a default class, and OnLoad queues a client
 * repaint for static headers.
 */
using System;
using System.Web.UI;
using Telerik.Web.UI;
using System.Collections.Generic;
using Telerik.Web.UI.ExportInfrastructure;
using System.Drawing;
using System.Text;
using Belvovan.CommonCore.Export;
using System.Web.UI.WebControls;

namespace Belvovan.Lib
{
    [ToolboxData("<{0}:xcGrid runat=server></{0}:xcGrid>")]
    public class xcGrid : RadGrid, IxcControl, Exportable
    {
        public xcGrid()
        {
            // Handlers are attached only when IsUsingCustomExporting reads false here. When it
            // reads true, none of the event methods below run and ExportTemplate is not reset.
            if (!IsUsingCustomExporting)
            {
                this.BiffExporting += new EventHandler<GridBiffExportingEventArgs>(xcGridBase_BiffExporting);
                this.PdfExporting += new OnGridPdfExportingEventHandler(xcGridBase_PdfExporting);
                this.HTMLExporting += xcGridBase_ExcelHtmlBaseExporting;
                this.ExportCellFormatting += new EventHandler<Telerik.Web.UI.ExportCellFormattingEventArgs>(xcGridBase_ExportCellFormatting);
                this.GridExporting += new OnGridExportingEventHandler(RadGrid1_GridExporting);
                this.ExcelMLExportStylesCreated += new GridExcelBuilder.GridExcelMLExportStylesCreatedEventHandler(xcGridBase_ExcelMLExportStylesCreated);
                this.ExcelMLWorkBookCreated += new EventHandler<GridExcelBuilder.GridExcelMLWorkBookCreatedEventArgs>(xcGridBase_ExcelMLWorkBookCreated);
                this.ExcelMLExportRowCreated += new GridExcelBuilder.GridExcelMLExportRowCreatedEventHandler(xcGridBase_ExcelMLExportRowCreated);
                this.ItemCreated += new GridItemEventHandler(xcGridBase_ItemCreated);

                // Stores a fresh template in ViewState, so the ExportTemplate getter returns this
                // instance until a caller assigns another.
                ExportTemplate = new ExportTemplate();
            }
        }

        /// <summary>
        /// Left-aligns every exported cell and colours its row by item type: plain items become
        /// white and every other item type, such as alternating items, becomes light gray #D3D3D3.
        /// The cell's parent is expected to be a GridDataItem.
        /// </summary>
        private void xcGridBase_ExportCellFormatting(object sender, ExportCellFormattingEventArgs e)
        {
            e.Cell.Style["text-align"] = "left";
            GridDataItem item = e.Cell.Parent as GridDataItem;
            if (item.ItemType == GridItemType.Item)
            {
                item.Style["background-color"] = "#FFFFFF";
            }
            else
            {
                item.Style["background-color"] = "#D3D3D3";
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            //Set the font name of grid items and header items from Rich Text Editor.
            if (this.MasterTableView != null)
            {
                LibCommon.SetFontNames(this.MasterTableView.Font);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to confirm on delete.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if to confirm on delete; otherwise, <c>false</c>.
        /// </value>
        public bool ConfirmOnDelete
        {
            get
            {
                // Every ViewState-backed property in this class follows this pattern: the first
                // read writes the default into ViewState, so later reads and postbacks return the
                // stored value.
                if (ViewState["ConfirmOnDelete"] == null)
                {
                    ViewState["ConfirmOnDelete"] = false;
                }
                return (bool)ViewState["ConfirmOnDelete"];
            }
            set
            {
                ViewState["ConfirmOnDelete"] = value;
            }
        }

        /// <summary>
        /// When true, the BIFF, PDF and Excel HTML export handlers add the ExportTemplate header,
        /// title, parameters and message around the grid data; it is false by default.
        /// </summary>
        public bool UseDefaultTemplateExport
        {
            get
            {
                if (ViewState["UseDefaultTemplateExport"] == null)
                {
                    ViewState["UseDefaultTemplateExport"] = false;
                }
                return (bool)ViewState["UseDefaultTemplateExport"];
            }
            set
            {
                ViewState["UseDefaultTemplateExport"] = value;
            }
        }

        /// <summary>
        /// Text for the delete confirmation; a fixed question is stored and returned when nothing
        /// was set.
        /// </summary>
        public string OnDeleteMessage
        {
            get
            {
                if (ViewState["OnDeleteMessage"] == null)
                {
                    ViewState["OnDeleteMessage"] = "Are you sure you want to delete this row?";
                }
                return (string)ViewState["OnDeleteMessage"];
            }
            set
            {
                ViewState["OnDeleteMessage"] = value;
            }
        }

        /// <summary>
        /// Holds the logo, user name, title, parameters, message and record flag that the template
        /// builders below read; a new one is created on first read if ViewState has none.
        /// </summary>
        public ExportTemplate ExportTemplate
        {
            get
            {
                if (ViewState["ExportTemplate"] == null)
                {
                    ViewState["ExportTemplate"] = new ExportTemplate();
                }
                return (ExportTemplate)ViewState["ExportTemplate"];
            }
            set
            {
                ViewState["ExportTemplate"] = value;
            }
        }


        /// <summary>
        /// Read by the constructor to decide whether the built-in export handlers are attached.
        /// </summary>
        public bool IsUsingCustomExporting
        {
            get
            {
                if (ViewState["IsUsingCustomExporting"] == null)
                {
                    ViewState["IsUsingCustomExporting"] = false;
                }
                return (bool)ViewState["IsUsingCustomExporting"];
            }
            set
            {
                ViewState["IsUsingCustomExporting"] = value;
            }
        }

        /// <summary>
        /// Set by the ExportTo methods; while it is true, ItemCreated spreads column widths evenly
        /// for PDF output.
        /// </summary>
        public bool IsExportPDF
        {
            get
            {
                if (ViewState["IsExportPDF"] == null)
                {
                    ViewState["IsExportPDF"] = false;
                }
                return (bool)ViewState["IsExportPDF"];
            }
            set
            {
                ViewState["IsExportPDF"] = value;
            }
        }

        /// <summary>
        /// One width per exported column, in left-to-right order, used by the BIFF handler; a zero
        /// or missing entry falls back to 50.
        /// </summary>
        public List<int> ExcelExportColWidths
        {
            get
            {
                if (ViewState["ExcelExportColWidths"] == null)
                {
                    ViewState["ExcelExportColWidths"] = new List<int>();
                }
                return (List<int>)ViewState["ExcelExportColWidths"];
            }
            set
            {
                ViewState["ExcelExportColWidths"] = value;
            }
        }
        /// <summary>
        /// Widths for the PDF colgroup, one per column; a value of zero or less becomes 50px, and
        /// an empty list switches the PDF table to its auto-layout styling.
        /// </summary>
        public List<int> PDFExportColWidths
        {
            get
            {
                if (ViewState["PDFExportColWidths"] == null)
                {
                    ViewState["PDFExportColWidths"] = new List<int>();
                }
                return (List<int>)ViewState["PDFExportColWidths"];
            }
            set
            {
                ViewState["PDFExportColWidths"] = value;
            }
        }

        /// <summary>
        /// Caption texts written as an extra row above the column headers in BIFF and ExcelML
        /// exports, one text per column starting at the first; an empty list adds no row.
        /// </summary>
        public List<string> ExportHeaderRow
        {
            get
            {
                if (ViewState["ExportHeaderRow"] == null)
                {
                    ViewState["ExportHeaderRow"] = new List<string>();
                }
                return (List<string>)ViewState["ExportHeaderRow"];
            }
            set
            {
                ViewState["ExportHeaderRow"] = value;
            }
        }
        /// <summary>
        /// An empty class is replaced by GetDefaultClass and stored, so the default is then kept
        /// like an explicitly set value.
        /// </summary>
        public override string CssClass
        {
            get
            {
                if (base.CssClass == "")
                {
                    base.CssClass = GetDefaultClass();
                }
                return base.CssClass;
            }
            set
            {
                base.CssClass = value;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            LibCommon.SetClass(this);
            base.OnPreRender(e);
        }

        protected override void RenderContents(HtmlTextWriter output)
        {
            base.RenderContents(output);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (this.Visible && this.ClientSettings.Scrolling.UseStaticHeaders)
            {
                //Please do not change this setTimeout of 10 milliseconds. Needed because the
                //Telerik Repaint Method throws error when Static Headers property is enabled.
                string script = "setTimeout(\" var grid = $find('" + this.ClientID + "'); if (grid) grid.repaint(); \", 10);";

                // On first load the script is registered as a startup script; on postback it goes
                // in as a client script block. The key includes the ClientID, so each grid gets
                // its own script, and a second registration with the same key is ignored.
                if (!this.Page.IsPostBack)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "repaint" + this.ClientID, script, true);
                }
                else
                {
                    ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "repaint" + this.ClientID, script, true);
                }
            }
        }

        /// <summary>
        /// Uses the remainder, so negative odd numbers count as odd too: -3 % 2 is -1, which is not
        /// 0.
        /// </summary>
        protected bool IsOdd(int value)
        {
            return value % 2 != 0;
        }



        /// <summary>
        /// Restyles the BIFF export table in place. Every cell gets thin black borders, left
        /// alignment, text format and no spanning, and the columns get widths. An optional caption
        /// row is opened above the headers, then rows get header and alternating colours. The
        /// default template is added last.
        /// </summary>
        public void xcGridBase_BiffExporting(object sender, GridBiffExportingEventArgs e)
        {

            foreach (Cell cell in e.ExportStructure.Tables[0].Cells)
            {
                cell.Style.BorderTopColor = System.Drawing.Color.Black;
                cell.Style.BorderTopStyle = BorderStyle.Solid;
                cell.Style.BorderLeftColor = System.Drawing.Color.Black;
                cell.Style.BorderLeftStyle = BorderStyle.Solid;
                cell.Style.BorderRightColor = System.Drawing.Color.Black;
                cell.Style.BorderRightStyle = BorderStyle.Solid;
                cell.Style.BorderBottomColor = System.Drawing.Color.Black;
                cell.Style.BorderBottomStyle = BorderStyle.Solid;

                cell.Style.HorizontalAlign = HorizontalAlign.Left;

                // The format @ makes Excel treat each value as text, so numbers and dates keep
                // their exported strings.
                cell.Format = @"\@";

                // Forces every cell to span a single column, undoing any span the grid export
                // produced.
                cell.Colspan = 1;
            }


            // Columns are indexed from 1 while ExcelExportColWidths is indexed from 0, hence the i
            // - 1. For example, widths {120, 0} with three columns give 120, 50 and 50: the zero
            // and the missing third entry both fall back to 50.
            for (int i = 1; i < e.ExportStructure.Tables[0].Columns.Count + 1; i++)
            {
                int width = 50;
                if (this.ExcelExportColWidths.Count > 0 && this.ExcelExportColWidths.Count >= i)
                {
                    width = this.ExcelExportColWidths[i - 1];
                    if (width == 0)
                    {
                        width = 50;
                    }
                }

                e.ExportStructure.Tables[0].Columns[i].Width = width;
            }


            // Row index of the grid's column header row, which is the first row coloured below.
            int rowStartIndex = 1;

            if (ExportHeaderRow.Count > 0)
            {
                rowStartIndex = 3;
                var table = e.ExportStructure.Tables[0];
                // Opens two rows at row 1. The captions fill row 1, row 2 stays blank, and the
                // column headers move from row 1 to row 3.
                table.ShiftRowsDown(1, 2);
                for (int i = 0; i < ExportHeaderRow.Count; i++)
                {
                    // Cells are addressed column first and row second, so caption i goes into
                    // column i + 1 of row 1.
                    Cell hcell = table.Cells[i + 1, 1];
                    hcell.Value = ExportHeaderRow[i];
                    hcell.Style.HorizontalAlign = HorizontalAlign.Left;
                    hcell.Style.Font.Bold = true;
                }
            }

            // Rows are 1-based. The header row turns gray with white text; after it, odd-numbered
            // rows are light gray and even ones white. With captions the header is row 3, row 4 is
            // white and row 5 light gray, while the rows above the header get no row colour.
            for (int i = rowStartIndex; i < e.ExportStructure.Tables[0].Rows.Count + 1; i++)
            {

                Row row = e.ExportStructure.Tables[0].Rows[i];
                if (i == rowStartIndex)
                {
                    row.Style.BackColor = System.Drawing.Color.Gray;
                    row.Style.ForeColor = System.Drawing.Color.White;
                }
                else if (IsOdd(i))
                {
                    row.Style.BackColor = System.Drawing.Color.LightGray;
                }
                else
                {
                    row.Style.BackColor = System.Drawing.Color.White;
                }
            }


            // Runs after the caption rows are in place, so the template's 15-row shift starts at
            // row 3, below the caption block.
            if (UseDefaultTemplateExport)
            {
                SetExcelBiffExportTemplate(sender, e);
            }


        }

        /// <summary>
        /// For the header row, when captions exist, inserts a row of caption cells at index 0 above
        /// it. It then moves the worksheet's AutoFilter range reference from row 1 to row 2, so the
        /// filter stays on the column headers, which now sit one row lower.
        /// </summary>
        public void xcGridBase_ExcelMLExportRowCreated(object source, GridExcelBuilder.GridExportExcelMLRowCreatedArgs e)
        {
            if (e.RowType == Telerik.Web.UI.GridExcelBuilder.GridExportExcelMLRowType.HeaderRow && ExportHeaderRow.Count > 0)
            {
                var row = new Telerik.Web.UI.GridExcelBuilder.RowElement();
                for (int i = 0; i < ExportHeaderRow.Count; i++)
                {
                    var cell = new Telerik.Web.UI.GridExcelBuilder.CellElement();
                    cell.Data.DataItem = ExportHeaderRow[i];
                    row.Cells.Add(cell);
                }
                e.Worksheet.Table.Rows.Insert(0, row);

                e.Worksheet.AutoFilter.Range = e.Worksheet.AutoFilter.Range.Replace("R1", "R2");
            }


            // The attribute is added once to a row that has cells.
            foreach (var cell in e.Row.Cells)
            {
                if (!e.Row.Attributes.Contains("ss:AutoFitHeight"))
                    e.Row.Attributes.Add("ss:AutoFitHeight", "1");
            }
        }

        /// <summary>
        /// Gives every ExcelML style the same four black continuous borders and text wrapping. It
        /// also sets solid fills: gray for the header style, light gray for alternating item styles
        /// and white for plain item styles.
        /// </summary>
        public void xcGridBase_ExcelMLExportStylesCreated(object source, GridExcelBuilder.GridExportExcelMLStyleCreatedArgs e)
        {
            GridExcelBuilder.BorderStylesCollection allBorders = new GridExcelBuilder.BorderStylesCollection();
            GridExcelBuilder.BorderStyles border = null;

            // Define border styles for all regions.
            for (int i = 1; i <= 4; i++)
            {
                // Casts 1 through 4 to PositionType, making one border per position value; the
                // same four objects are then added to every style.
                border = new GridExcelBuilder.BorderStyles();
                border.PositionType = (GridExcelBuilder.PositionType)i;
                border.Color = Color.Black;
                border.LineStyle = GridExcelBuilder.LineStyle.Continuous;
                border.Weight = 1;

                allBorders.Add(border);
            }

            // Iterate over all styles
            foreach (GridExcelBuilder.StyleElement style in e.Styles)
            {
                // Set interior color of header cells
                if (style.Id == "headerStyle")
                {
                    style.InteriorStyle.Pattern = GridExcelBuilder.InteriorPatternType.Solid;
                    style.InteriorStyle.Color = Color.Gray;
                }

                // Set interior color of alternating cells
                if (style.Id == "alternatingItemStyle" || style.Id == "alternatingPriceItemStyle" || style.Id == "alternatingPercentItemStyle" || style.Id == "alternatingDateItemStyle")
                {
                    style.InteriorStyle.Pattern = GridExcelBuilder.InteriorPatternType.Solid;
                    style.InteriorStyle.Color = Color.LightGray;
                }

                // Set interior color of cells
                if (style.Id.Contains("itemStyle") || style.Id == "priceItemStyle" || style.Id == "percentItemStyle" || style.Id == "dateItemStyle")
                {
                    // Contains is case-sensitive, so "alternatingItemStyle" does not contain
                    // "itemStyle" and keeps the light gray set above, while "itemStyle" itself
                    // matches. The price, percent and date item styles need their own checks for
                    // the same reason.
                    style.InteriorStyle.Pattern = GridExcelBuilder.InteriorPatternType.Solid;
                    style.InteriorStyle.Color = Color.White;
                }

                // Set borders of cells
                foreach (GridExcelBuilder.BorderStyles borderStyle in allBorders)
                {
                    style.Borders.Add(borderStyle);
                }

                // Wrap text withing cells
                style.AlignmentElement.Attributes.Add("ss:WrapText", "1");
            }

        }

        /// <summary>
        /// Marks the first worksheet's table with x:FullColumns and gives every column a width of
        /// 200. Any existing ss:Width is removed first, so each column carries one width attribute.
        /// </summary>
        public void xcGridBase_ExcelMLWorkBookCreated(object sender, GridExcelBuilder.GridExcelMLWorkBookCreatedEventArgs e)
        {
            e.WorkBook.Worksheets[0].Table.Attributes.Add("x:FullColumns", "1");

            // Set column width
            foreach (GridExcelBuilder.ColumnElement col in e.WorkBook.Worksheets[0].Table.Columns)
            {
                if (col.Attributes.Contains("ss:Width"))
                {
                    col.Attributes.Remove("ss:Width");
                }

                col.Attributes.Add("ss:Width", "200");
            }
        }

        /// <summary>
        /// Rewrites the raw HTML the PDF exporter receives: an optional custom colgroup, the table
        /// width and layout, and inline styles for bare header and data cells. The default template
        /// is applied last when enabled.
        /// </summary>
        public void xcGridBase_PdfExporting(object source, GridPdfExportingArgs e)
        {
            // ExportToPdf replaces this list with an empty one right before starting the export,
            // so on that path this branch runs only if the list is filled again during the export.
            if (this.PDFExportColWidths.Count > 0)
            {
                string colGroupTag = string.Empty;
                int colGroupStart = e.RawHTML.IndexOf("<colgroup>");
                if (colGroupStart > -1)
                {
                    // 11 is the length of "</colgroup>", so the substring runs from the opening
                    // tag through the closing one.
                    int colGroupEnd = e.RawHTML.IndexOf("</colgroup>", colGroupStart) + 11;
                    colGroupTag = e.RawHTML.Substring(colGroupStart, (colGroupEnd - colGroupStart));
                }

                if (!string.IsNullOrEmpty(colGroupTag))
                {
                    StringBuilder colGroup = new StringBuilder();
                    colGroup.Append("<colgroup>");

                    for (int i = 0; i < this.PDFExportColWidths.Count; i++)
                    {
                        // A positive width gets 5 pixels of padding, so 120 becomes "125px"; zero
                        // or a negative value becomes "50px".
                        string width = this.PDFExportColWidths[i] > 0 ? Unit.Pixel(this.PDFExportColWidths[i] + 5).ToString() : "50px";
                        colGroup.Append(string.Format("\r\n\t\t<col style=\"width:{0}\" />", width));
                    }
                    colGroup.Append("\r\n\t</colgroup>");

                    e.RawHTML = e.RawHTML.Replace(colGroupTag, colGroup.ToString());
                }
            }

            e.RawHTML = e.RawHTML.Replace("width:100%;width:100%;", "width:100%;");
            // Without custom widths, an auto-layout table keeps its 100% width and gains a border.
            // With custom widths, the table is fixed at 1600px whichever layout it had, so the
            // colgroup widths set the column sizes.
            if (this.PDFExportColWidths.Count == 0)
            {
                e.RawHTML = e.RawHTML.Replace("width:100%;table-layout:auto;", "width:100% ; border: 1px solid #666; border-collapse: collapse; margin: 0;");
            }
            else
            {
                if (e.RawHTML.IndexOf("width:100%;table-layout:auto;") < 0)
                {
                    e.RawHTML = e.RawHTML.Replace("width:100%;table-layout:fixed;", "width:1600px;table-layout:fixed; border: 1px solid #666; border-collapse: collapse; margin: 0;");
                }
                else
                {
                    e.RawHTML = e.RawHTML.Replace("width:100%;table-layout:auto;", "width:1600px;table-layout:fixed; border: 1px solid #666; border-collapse: collapse; margin: 0;");
                }
            }

            // Only bare <th scope="col"> and <td> tags match, so tags that already carry
            // attributes keep their own styling.
            e.RawHTML = e.RawHTML.Replace("<th scope=\"col\">", "<th scope=\"col\" style=\"font-weight: normal; color: #fff; background-color: #333; border: 1px solid #f1f1f1; white-space: normal; padding: 2px 3px; vertical-align: bottom; line-height: 20px; text-align: left; font-family: 'Segoe UI Light', 'Helvetica Neue', 'Segoe UI', 'Segoe WP', sans-serif; font-size: 10px; \">");
            e.RawHTML = e.RawHTML.Replace("<td>", "<td style=\"font-weight: normal; color: #000; background-color: #fff; border: 1px solid #f1f1f1; white-space: normal;border-top: 1px solid #ddd; border-bottom: 1px solid #ddd; border-right: 1px solid #f1f1f1; border-left: 1px solid #f1f1f1; padding: 2px 5px; vertical-align: top; text-align: left; font-family: 'Segoe UI Light', 'Helvetica Neue', 'Segoe UI', 'Segoe WP', sans-serif; font-size: 10px; \">");

            if (UseDefaultTemplateExport)
            {
                SetPdfExportTemplate(source, e);
            }
        }

        /// <summary>
        /// Runs FormatPdfOutput for every data item created while IsExportPDF is true, so the
        /// column widths are recomputed once per data row.
        /// </summary>
        public void xcGridBase_ItemCreated(object sender, GridItemEventArgs e)
        {
            /****************** Make column width equal before exporting to Pdf **************/
            if (IsExportPDF)
            {
                if (e.Item is GridDataItem)
                {

                    this.FormatPdfOutput(this);

                }
            }

        }

        /// <summary>
        /// Splits 100% evenly across the visible columns, then hides visible columns with empty
        /// header text and gives them 0%. The split uses the count taken before hiding. Four
        /// visible columns with one empty header give the three kept columns 25% each on the first
        /// call, and 33.33% each on the next call, which counts three.
        /// </summary>
        private void FormatPdfOutput(RadGrid radGrid)
        {
            double numberOfColumns = 0;

            foreach (GridColumn dgc in radGrid.Columns)
            {
                if (dgc.Visible)
                    numberOfColumns++;
            }

            // The count is a double, so the division yields a fractional percentage: 100 / 3 is
            // 33.33.
            double columnWidth = (100 / numberOfColumns);

            foreach (GridColumn dgc in radGrid.Columns)
            {
                if (dgc.Visible)
                {
                    dgc.Visible = dgc.HeaderText.Length > 0;
                    dgc.HeaderStyle.Width = dgc.Visible ? Unit.Percentage(columnWidth) : Unit.Percentage(0);
                }
            }

        }

        /// <summary>
        /// Gets the default class.
        /// </summary>
        /// <returns></returns>
        public string GetDefaultClass()
        {
            return "GridView";
        }

        /// <summary>
        /// Exports to excel html (xls) format
        /// </summary>
        public void ExportToExcelHtml()
        {
            // A PDF export earlier on the page leaves IsExportPDF true in ViewState; clearing it
            // stops ItemCreated from resizing columns for this export.
            IsExportPDF = false;

            this.ExportSettings.FileName = ExportTemplate.FileName;
            this.ExportSettings.ExportOnlyData = true;
            this.ExportSettings.Excel.FileExtension = "xls";
            // With the Html format, the template header is added by SetExcelHtmlExportTemplate
            // through RadGrid1_GridExporting; the Biff format below uses
            // SetExcelBiffExportTemplate instead.
            this.ExportSettings.Excel.Format = GridExcelExportFormat.Html;
            this.MasterTableView.ExportToExcel();
        }

        /// <summary>
        /// Exports to excel biff (.xls) format
        /// </summary>
        public void ExportToExcelBiff()
        {
            IsExportPDF = false;

            this.ExportSettings.FileName = ExportTemplate.FileName;
            this.ExportSettings.ExportOnlyData = true;
            this.ExportSettings.Excel.FileExtension = "xls";
            this.ExportSettings.Excel.Format = GridExcelExportFormat.Biff;

            this.MasterTableView.ExportToExcel();
        }

        public void ExportToPdf()
        {
            // Turns on the per-item column equalising in ItemCreated for this export.
            IsExportPDF = true;

            this.ExportSettings.FileName = ExportTemplate.FileName;


            // The page is 600mm wide and 300mm high, a landscape sheet.
            this.ExportSettings.Pdf.PageHeight = Unit.Parse("300mm");
            this.ExportSettings.Pdf.PageWidth = Unit.Parse("600mm");


            this.ExportSettings.Pdf.PageHeaderMargin = Unit.Pixel(Convert.ToInt32(25));
            // The logo URL and user name are inserted into the header markup unchanged. The right
            // cell shows the user name above the export time from GetCurrentDate.
            this.ExportSettings.Pdf.PageHeader.LeftCell.Text = string.Format("<div style=\"margin-left:70px;\"> <img src='{0}'/> </div>", this.ExportTemplate.Header.LogoUrl);
            this.ExportSettings.Pdf.PageHeader.LeftCell.TextAlign = GridPdfPageHeaderFooterCell.CellTextAlign.Left;

            this.ExportSettings.Pdf.PageHeader.RightCell.Text = string.Format("<div style=\"font-size:14px;margin-right:70px;\"><br /> {0} <br /> {1} </div>", this.ExportTemplate.Header.UserName, this.GetCurrentDate());
            this.ExportSettings.Pdf.PageHeader.RightCell.TextAlign = GridPdfPageHeaderFooterCell.CellTextAlign.Right;


            this.ExportSettings.Pdf.PageFooterMargin = Unit.Pixel(Convert.ToInt32(25));
            // The footer's right cell holds only the page-number placeholder tag.
            this.ExportSettings.Pdf.PageFooter.RightCell.Text = "<div style=\"font-size:14px;margin-right:70px;\"><?page-number?></div>";
            this.ExportSettings.Pdf.PageFooter.RightCell.TextAlign = GridPdfPageHeaderFooterCell.CellTextAlign.Right;

            // An empty width list makes xcGridBase_PdfExporting skip the custom colgroup and use
            // the auto-layout styling unless the list is refilled.
            PDFExportColWidths = new List<int>();


            this.MasterTableView.ExportToPdf();
        }


        public void ExportToWord()
        {
            // Exports with whatever ExportSettings and IsExportPDF value earlier calls left in
            // place, since nothing is set here.
            this.MasterTableView.ExportToWord();
        }

        /// <summary>
        /// Builds an HTML table holding the logo text, user name, export time, title, a Parameters
        /// list with one row per parameter, and the message. The table is inserted right after the
        /// first &lt;body&gt; tag of the Excel HTML output; if no &lt;body&gt; is found, the output
        /// is left as it is.
        /// </summary>
        private void SetExcelHtmlExportTemplate(object source, GridExportingArgs e)
        {
            StringBuilder header = new StringBuilder();
            header.Append("<table style=\"width:100%;table-layout:fixed;overflow:hidden;empty-cells:show;\">");
            header.Append("<tbody>");
            header.Append("<tr>");
            header.Append("<td rowspan=\"2\" style=\"font-family:Candara,Calibri,Segoe,'Segoe UI',Optima,Arial,sans-serif;color:#5396FE\";><h1>" + this.ExportTemplate.Header.LogoText + "</h1><td>");
            header.Append("<td></td>");
            header.Append("<td></td>");
            header.Append("<td style=\"text-align:left;font-size:14px\">" + this.ExportTemplate.Header.UserName + "</td>");
            header.Append("</tr>");

            header.Append("<tr>");
            header.Append("<td></td>");
            header.Append("<td></td>");
            header.Append("<td></td>");
            // mso-number-format with @ tells Excel to keep the time stamp as text.
            header.Append("<td style=\"text-align:left;font-size:14px;mso-number-format:\\@ \">" + this.GetCurrentDate() + "</td>");
            header.Append("</tr>");

            header.Append("<tr>");
            header.Append("<td></br></td>");
            header.Append("</tr>");

            header.Append("<tr>");
            header.Append("<td></td>");
            header.Append("<td colspan=\"2\" style=\"text-align:center;font-weight:bold;font-size:16px;\">" + ExportTemplate.Title + "</td>");
            header.Append("<td></td>");
            header.Append("</tr>");

            header.Append("<tr>");
            header.Append("<td style=\"font-weight:bold;font-size:14px;\">Parameters : </td>");
            header.Append("</tr>");

            foreach (ExportParameter parameter in this.ExportTemplate.Parameters)
            {
                header.Append("<tr>");
                header.Append("<td style=\"font-size:14px;\">" + parameter.ToString() + "</td>");
                header.Append("</tr>");
            }
            header.Append("<tr>");
            header.Append("<td></br></td>");
            header.Append("</tr>");

            header.Append("<tr>");
            header.Append("<td colspan=\"5\">" + this.ExportTemplate.Message + "</td>");
            header.Append("</tr>");
            header.Append("</tbody>");
            header.Append("</table>");

            string exportOutput = e.ExportOutput;
            string appendText = "<body>";
            int pos = exportOutput.IndexOf(appendText);
            if (pos > -1)
            {
                // Moves past the tag itself, so the header lands inside the body.
                pos = pos + appendText.Length;
                e.ExportOutput = exportOutput.Insert(pos, header.ToString());
            }
        }

        /// <summary>
        /// Adds the HTML template only for Excel exports with UseDefaultTemplateExport set.
        /// </summary>
        protected void RadGrid1_GridExporting(object source, GridExportingArgs e)
        {
            if (e.ExportType == ExportType.Excel)
            {
                if (this.UseDefaultTemplateExport)
                {
                    SetExcelHtmlExportTemplate(source, e);
                }
            }
        }

        /// <summary>
        /// Rebuilds the PDF HTML as the title, the parameter block, the optional message, and then
        /// the grid HTML, or a "No records" message when ExportTemplate.HasRecords is false.
        /// Despite its name, footer is placed before the grid.
        /// </summary>
        private void SetPdfExportTemplate(object obj, GridPdfExportingArgs e)
        {
            if (e != null)
            {
                // Strips nobr tags and removes the angle brackets around the MACHINENAME token.
                e.RawHTML = e.RawHTML.Replace("<nobr>", "").Replace("</nobr>", "").Replace("<MACHINENAME>", "MACHINENAME");
                string defaultHeader = "<div width=\"100%\" style=\"text-align:center;font-size:12px;font-family:Verdana;\"><h3>{0}</h3></div>";
                string noRecordsMsg = "<div width=\"100%\" style=\"text-align:center;font-size:14px;font-family:Verdana;padding-top:10px\"> No records to display </div>";

                string header = string.Format(defaultHeader, this.ExportTemplate.Title);

                string headerMessage = string.Empty;
                if (!string.IsNullOrEmpty(this.ExportTemplate.Message))
                {
                    headerMessage = "<div style=\"font-size:14px; padding-left:100px; padding-right:100px; text-align: center;\"><p>" + this.ExportTemplate.Message + "</p></div>";
                }

                string footer = "<br /> <div style=\"font-size:14px;margin-right:70px;font-weight:bold\"> Parameters: <br /></div>";
                foreach (ExportParameter parameter in this.ExportTemplate.Parameters)
                {
                    footer += string.Format("<div style=\"font-size:14px;margin-right:70px;\">{0}<br /></div>", parameter.ToString());
                }

                e.RawHTML = header + footer + headerMessage + (this.ExportTemplate.HasRecords ? e.RawHTML : noRecordsMsg);
            }
        }


        /// <summary>
        /// Returns the local time as two-digit month, day and year, two spaces, then 24-hour time;
        /// the / in the pattern is the current culture's date separator.
        /// </summary>
        private string GetCurrentDate()
        {
            return DateTime.Now.ToString("MM/dd/yy") + "  " + DateTime.Now.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Opens 15 rows from row 3 when there is a caption row, otherwise from row 1, and fills
        /// the template cells. Cells are indexed column first and row second.
        /// </summary>
        private void SetExcelBiffExportTemplate(object obj, GridBiffExportingEventArgs e)
        {
            if (e != null)
            {
                var table = e.ExportStructure.Tables[0];
                // Shifting from row 3 keeps the caption row and its blank row above the template
                // block. Without captions the block starts at row 1, pushing the column headers
                // down from row 1 to row 16.
                table.ShiftRowsDown(ExportHeaderRow.Count > 0 ? 3 : 1, 15);

                // The logo image is placed over cells A2 to C2.
                table.InsertImage(new Range("A2", "C2"), this.ExportTemplate.Header.LogoUrl);
                table.Cells[1, 2].Style.HorizontalAlign = HorizontalAlign.Left;

                // Column 2, row 5 gets whatever column 1, row 1 holds, followed by the title, and
                // that source cell is emptied next. With captions, column 1, row 1 holds the first
                // caption, so it becomes the title's prefix.
                table.Cells[2, 5].Value = table.Cells[1, 1].Value + this.ExportTemplate.Title;

                table.Cells[1, 1].Value = "";
                table.Cells[2, 5].Style.BackColor = Color.White;
                table.Cells[2, 5].Style.Font.Bold = true;
                table.Cells[2, 5].Style.Font.Name = "Microsoft Sans Serif";
                table.Cells[2, 5].Style.BorderTopWidth = Unit.Pixel(20);
                table.Cells[2, 5].Style.Font.Size = FontUnit.Large;
                table.Cells[2, 5].Colspan = 2;

                // To set the row height for this row alone
                table.Rows[5].Height = 17;
                // Cells index column first, so the user name goes to column 5, row 2 and the
                // export time to column 5, row 3.
                table.Cells[5, 2].Value = this.ExportTemplate.Header.UserName;
                table.Cells[5, 2].Style.Font.Name = "Microsoft Sans Serif";
                table.Cells[5, 2].Style.Font.Size = FontUnit.Small;


                table.Cells[5, 3].Value = this.GetCurrentDate();
                table.Cells[5, 3].Style.Font.Name = "Microsoft Sans Serif";
                table.Cells[5, 3].Style.Font.Size = FontUnit.Small;
                table.Cells[5, 3].Style.BackColor = Color.White;
                table.Cells[5, 3].Style.ForeColor = Color.Black;

                // Put Parameters on Heading
                table.Cells[1, 7].Value = "Parameters: ";
                table.Cells[1, 7].Style.Font.Name = "Microsoft Sans Serif";
                table.Cells[1, 7].Style.Font.Size = FontUnit.Small;
                table.Cells[1, 7].Style.Font.Bold = true;
                table.Cells[1, 7].Style.BackColor = Color.White;
                table.Cells[1, 7].Style.ForeColor = Color.Black;
                table.Cells[1, 7].Style.HorizontalAlign = HorizontalAlign.Left;

                // Parameters go down column 1 on every other row from row 9. Two parameters land
                // in rows 9 and 11, and the message then goes to row 13; with no parameters the
                // message sits in row 9.
                int cellIndex = 9;
                // Add parameters list into parameters cell
                foreach (var parameter in this.ExportTemplate.Parameters)
                {
                    table.Cells[1, cellIndex].Value = parameter.ToString();
                    table.Cells[1, cellIndex].Style.Font.Name = "Microsoft Sans Serif";
                    table.Cells[1, cellIndex].Style.Font.Size = FontUnit.Small;
                    table.Cells[1, cellIndex].Style.BackColor = Color.White;
                    table.Cells[1, cellIndex].Style.ForeColor = Color.Black;
                    table.Cells[1, cellIndex].Style.HorizontalAlign = HorizontalAlign.Left;
                    cellIndex += 2;
                }


                // Add the message
                if (!string.IsNullOrEmpty(this.ExportTemplate.Message))
                {
                    table.Cells[1, cellIndex].Value = this.ExportTemplate.Message;
                    table.Cells[1, cellIndex].Style.Font.Name = "Microsoft Sans Serif";
                    table.Cells[1, cellIndex].Style.Font.Size = FontUnit.Small;
                    table.Cells[1, cellIndex].Style.BackColor = Color.White;
                    table.Cells[1, cellIndex].Style.ForeColor = Color.Black;
                    table.Cells[1, cellIndex].Style.HorizontalAlign = HorizontalAlign.Left;
                }

                // index only records that a "Scan Date" or "Activity Date" value has been seen. It
                // is not compared with each cell's column, so that cell and every cell enumerated
                // after it get the date-time format.
                int index = -1;

                foreach (Cell cell in e.ExportStructure.Tables[0].Cells)
                {
                    // Removes nobr tags left in cell values.
                    if (cell.Value != null)
                        if (cell.Value.ToString().Contains("<nobr>"))
                            cell.Value = cell.Value.ToString().Replace("<nobr>", "").Replace("</nobr>", "");
                    if (cell.Value != null)
                        if (cell.Value.ToString().Contains("Scan Date") || cell.Value.ToString().Contains("Activity Date"))
                        {
                            index = cell.ColIndex;
                        }

                    if (index != -1)
                    {
                        cell.Format = "m/d/yyyy h:mm:ss";
                    }
                }
            }
        }

        /// <summary>
        /// Appends a CSS rule to the HTML export's styles, so header cells are bold, white on dark
        /// gray, left-aligned and 12px.
        /// </summary>
        void xcGridBase_ExcelHtmlBaseExporting(object obj, GridHTMLExportingEventArgs evt)
        {
            evt.Styles.Append("thead th{ font-weight:bold;color:#fff; background-color:#333; border:1px solid #f1f1f1; white-space:normal; padding:2px 3px;vertical-align:bottom; line-height:20px; text-align:left; font-family:'Segoe UI Light', 'Helvetica Neue', 'Segoe UI', 'Segoe WP', sans-serif; font-size: 12px;}");
        }

    }
}
