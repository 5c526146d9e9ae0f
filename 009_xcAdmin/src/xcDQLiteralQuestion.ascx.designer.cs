namespace xcAdmin
{
    public partial class xcDQLiteralQuestion
    {
        protected global::Belvovan.Lib.xcLabel dqQuestion;

        protected global::Belvovan.Lib.xcLabel lblMessage;

        protected global::Belvovan.Lib.xcLabel lblRequired;
    }
}
