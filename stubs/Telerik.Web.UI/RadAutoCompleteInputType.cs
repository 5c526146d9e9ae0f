// Stand-in for Telerik.Web.UI.RadAutoCompleteInputType (Telerik UI for ASP.NET AJAX): whether an autocomplete box holds tokens or plain text.

namespace Telerik.Web.UI
{
    public enum RadAutoCompleteInputType
    {
        Token,
        Text,
    }
}
