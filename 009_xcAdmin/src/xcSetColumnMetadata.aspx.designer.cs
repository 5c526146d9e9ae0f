namespace xcAdmin
{
    public partial class xcSetColumnMetadata
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::Belvovan.Lib.xcTitleBox tbType;
        protected global::System.Web.UI.UpdatePanel UpdatePanel2;
        protected global::Belvovan.Lib.xcTitleBox tbSelectColumn;
        protected global::System.Web.UI.UpdatePanel UpdatePanel3;
        protected global::Belvovan.Lib.xcTitleBox tbValue;
    }
}
