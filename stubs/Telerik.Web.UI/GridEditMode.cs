// Stand-in for Telerik.Web.UI.GridEditMode (Telerik UI for ASP.NET AJAX): how a grid row is edited.
namespace Telerik.Web.UI
{
    public enum GridEditMode
    {
        InPlace,
        EditForms,
        PopUp,
        Batch,
    }
}
