namespace xcAdmin
{
    public partial class xcDQLibraryListQuestion
    {
        protected global::System.Web.UI.UpdatePanel updUC;

        protected global::Belvovan.Lib.xcLabel dqQuestion;

        protected global::System.Web.UI.UpdatePanel updList;

        protected global::Belvovan.Lib.xcLabel dqAnswer;

        protected global::Belvovan.Lib.xcButton xcBrowseDes;

        protected global::Belvovan.Lib.xcButton btnClearList;

        protected global::Belvovan.Lib.xcLabel lblRequired;
    }
}
