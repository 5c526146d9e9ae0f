// Stand-in for Telerik.Web.UI.RadDateInput (Telerik UI for ASP.NET AJAX): the text input of a date picker: its text and attributes are the picker's.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadDateInput
    {
        private readonly TextBox owner;

        internal RadDateInput(TextBox owner)
        {
            this.owner = owner;
        }

        public string Text { get { return owner.Text; } set { owner.Text = value; } }
        public bool IsEmpty { get { return string.IsNullOrEmpty(owner.Text); } }
        public AttributeCollection Attributes { get { return owner.Attributes; } }
        public string DateFormat { get; set; }
        public string DisplayDateFormat { get; set; }
        public Unit Width { get { return owner.Width; } set { owner.Width = value; } }
        public bool ReadOnly { get { return owner.ReadOnly; } set { owner.ReadOnly = value; } }
        public string EmptyMessage { get; set; }
    }
}
