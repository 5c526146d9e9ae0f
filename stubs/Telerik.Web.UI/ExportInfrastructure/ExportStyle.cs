// Stand-in for Telerik.Web.UI.ExportInfrastructure.ExportStyle (Telerik UI for ASP.NET AJAX): the style of an exported cell, row or column.
using System.Drawing;
using System.Text;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI.ExportInfrastructure
{
    public class ExportStyle
    {
        private readonly FontInfoData font = new FontInfoData();

        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public HorizontalAlign HorizontalAlign { get; set; }
        public Color BorderTopColor { get; set; }
        public Color BorderBottomColor { get; set; }
        public Color BorderLeftColor { get; set; }
        public Color BorderRightColor { get; set; }
        public BorderStyle BorderTopStyle { get; set; }
        public BorderStyle BorderBottomStyle { get; set; }
        public BorderStyle BorderLeftStyle { get; set; }
        public BorderStyle BorderRightStyle { get; set; }
        public Unit BorderTopWidth { get; set; }
        public FontInfoData Font { get { return font; } }

        internal string ToCss()
        {
            StringBuilder css = new StringBuilder();
            if (!BackColor.IsEmpty) css.Append("background-color:" + ColorTranslator.ToHtml(BackColor) + ";");
            if (!ForeColor.IsEmpty) css.Append("color:" + ColorTranslator.ToHtml(ForeColor) + ";");
            if (HorizontalAlign != HorizontalAlign.NotSet) css.Append("text-align:" + HorizontalAlign.ToString().ToLowerInvariant() + ";");
            Border(css, "top", BorderTopStyle, BorderTopColor, BorderTopWidth);
            Border(css, "bottom", BorderBottomStyle, BorderBottomColor, Unit.Empty);
            Border(css, "left", BorderLeftStyle, BorderLeftColor, Unit.Empty);
            Border(css, "right", BorderRightStyle, BorderRightColor, Unit.Empty);
            if (font.Bold) css.Append("font-weight:bold;");
            if (!string.IsNullOrEmpty(font.Name)) css.Append("font-family:'" + font.Name + "';");
            if (!font.Size.IsEmpty) css.Append("font-size:" + font.Size.ToString() + ";");
            return css.ToString();
        }

        private static void Border(StringBuilder css, string side, BorderStyle style, Color color, Unit width)
        {
            if (style == BorderStyle.NotSet && color.IsEmpty) return;
            css.Append("border-" + side + ":" + (width.IsEmpty ? "1px" : width.ToString()) + " " + (style == BorderStyle.NotSet ? "solid" : style.ToString().ToLowerInvariant()) + " " + (color.IsEmpty ? "black" : ColorTranslator.ToHtml(color)) + ";");
        }
    }
}
