namespace xcAdmin
{
    public partial class xcPermissionInheritanceMgr
    {
        protected global::Belvovan.Lib.xcRadioButton rbRestore;

        protected global::Belvovan.Lib.xcRadioButton rbBreak;

        protected global::Belvovan.Lib.xcRadioButton rbCopy;

        protected global::Belvovan.Lib.xcRadioButton rbLeave;

        protected global::Belvovan.Lib.xcCheckBox cbChildsOnly;
    }
}
