// Stand-in for Telerik.Web.UI.AutoCompleteBoxEntryCollection (Telerik UI for ASP.NET AJAX): the chosen entries of an autocomplete box.
using System.Collections.ObjectModel;

namespace Telerik.Web.UI
{
    public class AutoCompleteBoxEntryCollection : Collection<AutoCompleteBoxEntry>
    {
        public void Add(string text, string value) { Add(new AutoCompleteBoxEntry(text, value)); }
    }
}
