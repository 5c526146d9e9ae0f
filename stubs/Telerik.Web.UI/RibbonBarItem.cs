// Stand-in for Telerik.Web.UI.RibbonBarItem (Telerik UI for ASP.NET AJAX): a button or menu item of a ribbon: its text, value and the attributes it was loaded with.
using System.Collections.Generic;

namespace Telerik.Web.UI
{
    public class RibbonBarItem
    {
        private readonly Dictionary<string, string> attributes;

        internal RibbonBarItem(string text, string value, Dictionary<string, string> attributes)
        {
            Text = text;
            Value = value;
            this.attributes = attributes;
        }

        public string Text { get; private set; }
        public string Value { get; private set; }

        public string GetAttribute(string name)
        {
            string value;
            return attributes.TryGetValue(name, out value) ? value : null;
        }
    }
}
