namespace xcAdmin
{
    public partial class xcDQPeopleEditorQuestion
    {
        protected global::System.Web.UI.UpdatePanel updUC;

        protected global::Belvovan.Lib.xcLabel dqQuestion;

        protected PeopleEditorControl dqAnswer;

        protected global::Belvovan.Lib.xcLabel lblRequired;
    }
}
