namespace xcAdmin
{
    public partial class PeopleEditorControl
    {
        protected global::System.Web.UI.WebControls.PlaceHolder ControlPlaceHolder;

        protected global::System.Web.UI.WebControls.ImageButton pplEditor_checkNames;

        protected global::System.Web.UI.WebControls.ImageButton btnBrowse;

        protected global::System.Web.UI.WebControls.ImageButton btnCustomSelection;

        protected global::System.Web.UI.WebControls.Label lblWarningMessage;

        protected global::Belvovan.Lib.xcLabel lblProfileProp;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hiddenprofileprop;

        protected global::Belvovan.Lib.xcListBox pplEditorList;

        protected global::System.Web.UI.WebControls.ImageButton btnAddUser;

        protected global::System.Web.UI.WebControls.ImageButton btnCancelUser;

        protected global::System.Web.UI.WebControls.HiddenField Version;
    }
}
