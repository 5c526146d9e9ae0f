// Stand-in for Telerik.Web.UI.ControlItem (Telerik UI for ASP.NET AJAX): an item of a list control (combo box, list box, tree, menu, tab strip): a WebControl with text, value, selection and check state.
using System.Linq;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public abstract class ControlItem : WebControl
    {
        protected ControlItem()
        {
        }

        protected ControlItem(string text, string value)
            : this()
        {
            Text = text;
            Value = value;
        }

        public string Text { get; set; }
        public string Value { get; set; }
        public bool Selected { get; set; }
        public bool Checked { get; set; }
        public string ImageUrl { get; set; }
        public object DataItem { get; set; }

        /// <summary>The custom attribute names of the item.</summary>
        internal string[] AttributeKeys { get { return Attributes.Keys.Cast<string>().ToArray(); } }

        public override string ToString()
        {
            return Text;
        }
    }
}
