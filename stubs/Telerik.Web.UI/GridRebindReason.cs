// Stand-in for Telerik.Web.UI.GridRebindReason (Telerik UI for ASP.NET AJAX): why a grid asks for its data.
namespace Telerik.Web.UI
{
    public enum GridRebindReason
    {
        InitialLoad,
        ExplicitRebind,
        PostBackEvent,
        PostbackViewStateNotPersisted,
        DetailTableBinding,
    }
}
