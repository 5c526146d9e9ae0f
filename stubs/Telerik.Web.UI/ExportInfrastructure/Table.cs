// Stand-in for Telerik.Web.UI.ExportInfrastructure.Table (Telerik UI for ASP.NET AJAX): one exported table: cells by column and row, rows, columns and images; written out as an HTML table Excel opens.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace Telerik.Web.UI.ExportInfrastructure
{
    public class Table
    {
        private readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();
        private readonly IndexedList<Row> rows;
        private readonly IndexedList<Column> columns;
        private readonly List<KeyValuePair<Range, string>> images = new List<KeyValuePair<Range, string>>();

        public Table()
        {
            rows = new IndexedList<Row>(i => new Row { Index = i }, () => MaxRow);
            columns = new IndexedList<Column>(i => new Column { Index = i }, () => MaxColumn);
        }

        public string Title { get; set; }

        private static long Key(int col, int row) { return ((long)row << 20) | (uint)col; }

        /// <summary>The cell at a 1-based column and row; made on first use.</summary>
        public CellIndexer Cells { get { return new CellIndexer(this); } }

        public IndexedList<Row> Rows { get { return rows; } }

        public IndexedList<Column> Columns { get { return columns; } }

        internal int MaxRow { get { return cells.Count == 0 ? 0 : cells.Values.Max(c => c.RowIndex); } }

        internal int MaxColumn { get { return cells.Count == 0 ? 0 : cells.Values.Max(c => c.ColIndex); } }

        internal Cell GetCell(int col, int row)
        {
            Cell cell;
            if (!cells.TryGetValue(Key(col, row), out cell))
            {
                cell = new Cell(col, row);
                cells[Key(col, row)] = cell;
            }
            return cell;
        }

        internal IEnumerable<Cell> AllCells()
        {
            return cells.Values.OrderBy(c => c.RowIndex).ThenBy(c => c.ColIndex).ToList();
        }

        /// <summary>Moves every row from startRow on down by count rows.</summary>
        public void ShiftRowsDown(int startRow, int count)
        {
            List<Cell> moved = cells.Values.Where(c => c.RowIndex >= startRow).ToList();
            foreach (Cell c in moved) cells.Remove(Key(c.ColIndex, c.RowIndex));
            foreach (Cell c in moved)
            {
                c.RowIndex += count;
                cells[Key(c.ColIndex, c.RowIndex)] = c;
            }
            rows.Shift(startRow, count);
        }

        public void InsertImage(Range range, string url)
        {
            images.Add(new KeyValuePair<Range, string>(range, url));
        }

        internal string ToHtml()
        {
            StringBuilder html = new StringBuilder();
            html.Append("<table border=\"1\">");
            // The Range is ignored: each image goes in its own row ahead of the cells. Telerik's
            // table anchors the image at that range.
            foreach (KeyValuePair<Range, string> image in images)
            {
                html.Append("<tr><td><img src=\"" + HttpUtility.HtmlAttributeEncode(image.Value) + "\"/></td></tr>");
            }
            html.Append("<colgroup>");
            for (int c = 1; c <= MaxColumn; c++)
            {
                html.Append("<col style=\"width:" + (columns.Has(c) ? columns[c].Width : 50) + "px\"/>");
            }
            html.Append("</colgroup>");
            for (int r = 1; r <= MaxRow; r++)
            {
                Row row = rows.Has(r) ? rows[r] : null;
                html.Append("<tr" + (row == null ? "" : " style=\"" + row.Style.ToCss() + (row.Height > 0 ? "height:" + row.Height + "pt;" : "") + "\"") + ">");
                for (int c = 1; c <= MaxColumn; c++)
                {
                    Cell cell;
                    cells.TryGetValue(Key(c, r), out cell);
                    if (cell == null)
                    {
                        html.Append("<td></td>");
                        continue;
                    }
                    string format = string.IsNullOrEmpty(cell.Format) ? "" : "mso-number-format:'" + cell.Format.Replace("'", "") + "';";
                    html.Append("<td" + (cell.Colspan > 1 ? " colspan=\"" + cell.Colspan + "\"" : "") + " style=\"" + cell.Style.ToCss() + format + "\">");
                    html.Append(HttpUtility.HtmlEncode(Convert.ToString(cell.Value)));
                    html.Append("</td>");
                }
                html.Append("</tr>");
            }
            html.Append("</table>");
            return html.ToString();
        }

        public class CellIndexer : IEnumerable<Cell>
        {
            private readonly Table table;

            internal CellIndexer(Table table)
            {
                this.table = table;
            }

            public Cell this[int col, int row] { get { return table.GetCell(col, row); } }

            public IEnumerator<Cell> GetEnumerator() { return table.AllCells().GetEnumerator(); }

            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }
    }
}
