// Stand-in for Telerik.Web.UI.GridDropDownColumnEditor (Telerik UI for ASP.NET AJAX): a combo box editing a column's value.
namespace Telerik.Web.UI
{
    public class GridDropDownColumnEditor : GridColumnEditorBase
    {
        private readonly RadComboBox comboBox;

        public GridDropDownColumnEditor(RadComboBox comboBox)
        {
            this.comboBox = comboBox;
        }

        public string SelectedText { get { return comboBox.Text; } }

        public string SelectedValue
        {
            get { return comboBox.SelectedValue; }
            set { comboBox.SelectedValue = value; }
        }

        public override string ToString()
        {
            return SelectedValue;
        }
    }
}
