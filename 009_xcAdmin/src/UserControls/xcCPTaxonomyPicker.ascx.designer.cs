namespace xcAdmin.UserControls
{
    public partial class xcCPTaxonomyPicker
    {
        protected Telerik.Web.UI.RadWindow modalPopup;
        protected xcTaxonomyTree ctrlTaxonomyTree;
        protected Telerik.Web.UI.RadButton RadButtonSelect;
        protected Telerik.Web.UI.RadAutoCompleteBox RadAutoCompleteBoxSelect;
        protected Telerik.Web.UI.RadButton btnOk;
        protected Telerik.Web.UI.RadButton btnCancel;
        protected System.Web.UI.WebControls.Panel loadingPanelWrapper;
        protected Telerik.Web.UI.RadAutoCompleteBox RadAutoCompleteBoxTerms;
        protected Telerik.Web.UI.RadButton SetTermButton;
    }
}
