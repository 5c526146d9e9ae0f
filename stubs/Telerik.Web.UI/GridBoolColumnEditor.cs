// Stand-in for Telerik.Web.UI.GridBoolColumnEditor (Telerik UI for ASP.NET AJAX): a check box editing a column's value.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridBoolColumnEditor : GridColumnEditorBase
    {
        private readonly CheckBox checkBox;

        public GridBoolColumnEditor(CheckBox checkBox)
        {
            this.checkBox = checkBox;
        }

        public bool Value
        {
            get { return checkBox.Checked; }
            set { checkBox.Checked = value; }
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
