// Stand-in for Telerik.Web.UI.GridDateTimeColumnEditor (Telerik UI for ASP.NET AJAX): a date picker editing a column's value.
namespace Telerik.Web.UI
{
    public class GridDateTimeColumnEditor : GridColumnEditorBase
    {
        private readonly RadDatePicker picker;

        public GridDateTimeColumnEditor(RadDatePicker picker)
        {
            this.picker = picker;
        }

        public string Text
        {
            get { return picker.SelectedDate.HasValue ? picker.SelectedDate.Value.ToString() : ""; }
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
