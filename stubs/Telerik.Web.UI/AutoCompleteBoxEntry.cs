// Stand-in for Telerik.Web.UI.AutoCompleteBoxEntry (Telerik UI for ASP.NET AJAX): one chosen entry of an autocomplete box.

namespace Telerik.Web.UI
{
    public class AutoCompleteBoxEntry
    {
        public AutoCompleteBoxEntry()
        {
        }

        public AutoCompleteBoxEntry(string text, string value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; set; }
        public string Value { get; set; }
    }
}
