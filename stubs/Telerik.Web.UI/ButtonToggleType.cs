// Stand-in for Telerik.Web.UI.ButtonToggleType (Telerik UI for ASP.NET AJAX): how a button toggles.

namespace Telerik.Web.UI
{
    public enum ButtonToggleType
    {
        None,
        CheckBox,
        Radio,
        CustomToggle,
    }
}
