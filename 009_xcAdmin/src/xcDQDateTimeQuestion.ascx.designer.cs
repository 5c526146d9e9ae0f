namespace xcAdmin
{
    public partial class xcDQDateTimeQuestion
    {
        protected global::System.Web.UI.UpdatePanel updUC;

        protected global::Belvovan.Lib.xcLabel dqQuestion;

        protected global::Belvovan.Lib.xcDateTimePicker dqAnswer;

        protected global::Belvovan.Lib.xcLabel lblRequired;
    }
}
