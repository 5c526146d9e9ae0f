namespace xcAdmin
{
    public partial class xcDuplicatePermissions
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel2;
        protected global::Belvovan.Lib.xcRadioButton rbInheritNextLevel;
        protected global::Belvovan.Lib.xcRadioButton rbInheritAll;
        protected global::Belvovan.Lib.xcRadioButton rbUniqueDupLists;
        protected global::Belvovan.Lib.xcRadioButton rbLeaveUnique;
        protected global::System.Web.UI.UpdatePanel UpdDupFarm;
        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::Belvovan.Lib.xcLabel lblTarget;
        protected global::Belvovan.Lib.xcCheckBox cbBackupFirst;
        protected global::Belvovan.Lib.xcCheckBox cbReplacePerms;
        protected global::Belvovan.Lib.xcCheckBox cbUniqueDupLists;
        protected global::Belvovan.Lib.xcLabel XcLabel1;
        protected global::Belvovan.Lib.xcRadioButton rbMergeMembers;
        protected global::Belvovan.Lib.xcRadioButton rbReplaceMembers;
        protected global::Belvovan.Lib.xcRadioButton rbDoNotCopy;
        protected global::xcAdmin.Selection1 Selection91;
        protected global::Belvovan.Lib.xcPanel pnlValidateFarm;
        protected global::Belvovan.Lib.xcLabel lblDuplicateToFarm;
        protected global::Belvovan.Lib.xcButton btnYes;
        protected global::Belvovan.Lib.xcButton btnNo;
    }
}
