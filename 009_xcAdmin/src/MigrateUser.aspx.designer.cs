namespace xcAdmin
{
    public partial class xcMigrateUser
    {
        protected global::System.Web.UI.UpdatePanel updMain;

        protected global::Belvovan.Lib.xcLabel lblUsersToMigrate;

        protected PeopleEditorControl ctrlUsersToMigrate;

        protected global::Belvovan.Lib.xcLabel lblMigrateTo;

        protected PeopleEditorControl ctrlMigrateTo;

        protected global::Belvovan.Lib.xcLabel lblExclude;

        protected PeopleEditorControl ctrlExcludeUsers;

        protected global::Belvovan.Lib.xcCheckBox cbRemoveTargetPerm;

        protected global::System.Web.UI.WebControls.ImageButton imgRemoveTargetPerm;

        protected global::Belvovan.Lib.xcCheckBox cbVerifySid;

        protected global::Belvovan.Lib.xcCheckBox cbProcessADGroups;

        public new xcAdminActions Master
        {
            get
            {
                return ((xcAdminActions)(base.Master));
            }
        }
    }
}
