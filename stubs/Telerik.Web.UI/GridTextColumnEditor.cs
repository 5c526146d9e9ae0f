// Stand-in for Telerik.Web.UI.GridTextColumnEditor (Telerik UI for ASP.NET AJAX): a text box editing a column's value.
using System.Web;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridTextColumnEditor : GridColumnEditorBase
    {
        private readonly TextBox textBox;
        private readonly TableCell cell;

        public GridTextColumnEditor(TextBox textBox)
        {
            this.textBox = textBox;
        }

        internal GridTextColumnEditor(TableCell cell)
        {
            this.cell = cell;
        }

        public TextBox TextBoxControl { get { return textBox; } }

        public string Text
        {
            get { return textBox != null ? textBox.Text : HttpUtility.HtmlDecode(cell.Text); }
            set { if (textBox != null) textBox.Text = value; else cell.Text = HttpUtility.HtmlEncode(value); }
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
