namespace xcAdmin
{
    public partial class xcDQComboBoxQuestion
    {
        protected global::System.Web.UI.UpdatePanel updUC;

        protected global::Belvovan.Lib.xcLabel dqQuestion;

        protected global::Belvovan.Lib.xcDropDownList dqAnswer;

        protected global::Belvovan.Lib.xcLabel lblRequired;
    }
}
