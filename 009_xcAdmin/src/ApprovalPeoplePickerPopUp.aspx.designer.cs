namespace xcAdmin
{
    public partial class ApprovalPeoplePickerPopUp
    {
        protected global::System.Web.UI.WebControls.HiddenField CallerHiddenField;

        protected global::System.Web.UI.UpdatePanel updbtns;

        protected global::Belvovan.Lib.xcLabel ErrorLabel;

        protected global::xcAdmin.PeopleEditorControl UsersGroupsPeoplePicker;

        protected global::Belvovan.Lib.xcLabel ActionLabel;

        protected global::Belvovan.Lib.xcLabel ApproversLabel;

        protected global::Belvovan.Lib.xcLabel ApproversDetailsLabel;

        protected global::Belvovan.Lib.xcRadioButton SerialButton;

        protected global::Belvovan.Lib.xcRadioButton ParallelButton;

        protected global::Belvovan.Lib.xcLabel CCLabel;

        protected global::Belvovan.Lib.xcRadioButton CCButton;

        protected global::Belvovan.Lib.xcButton AddButton;

        protected global::Belvovan.Lib.xcButton CancelButton;
    }
}
