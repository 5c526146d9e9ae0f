// Stand-in for Telerik.Web.UI.AutoCompleteTextSettings (Telerik UI for ASP.NET AJAX): the text-mode settings of an autocomplete box.

namespace Telerik.Web.UI
{
    public class AutoCompleteTextSettings
    {
        public RadAutoCompleteSelectionMode SelectionMode { get; set; }
    }
}
