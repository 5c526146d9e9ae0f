namespace xcAdmin
{
    public partial class SPAlertMaint
    {
        protected global::System.Web.UI.UpdatePanel UpdPnlRBs;
        public global::Belvovan.Lib.xcDateTimePicker dtAlert;
        public global::Belvovan.Lib.xcDropDownList ddFrequency;
        public global::Belvovan.Lib.xcDropDownList ddDay;
        public global::Belvovan.Lib.xcDropDownList ddHour;
        public global::Belvovan.Lib.xcRadioButton rbAnyChange;
        public global::Belvovan.Lib.xcRadioButton rbAnything;
        public global::Belvovan.Lib.xcRadioButton rbAlerts1;
        public global::Belvovan.Lib.xcRadioButton rbAlerts2;
        public global::Belvovan.Lib.xcRadioButton rbAlerts3;
        public global::Belvovan.Lib.xcRadioButton rbAlerts4;
        public global::Belvovan.Lib.xcRadioButton rbAlerts5;
        public global::Belvovan.Lib.xcRadioButton rbAlerts6;
        public global::Belvovan.Lib.xcRadioButton rbAlerts7;
        public global::Belvovan.Lib.xcRadioButton rbAlerts8;
        public global::Belvovan.Lib.xcRadioButton rbAlertsView;
        public global::System.Web.UI.UpdatePanel updAlert;
        public global::Belvovan.Lib.xcDropDownList ddEventTypes;
        public global::Belvovan.Lib.xcDropDownList ddAlertType;
        public global::Belvovan.Lib.xcTextBox txtAlertTitle;
        public global::xcAdmin.PeopleEditorControl pckUsers;
        public global::Belvovan.Lib.xcLabel lblEventType;
        public global::System.Web.UI.UpdatePanel updRow2;
        public global::Telerik.Web.UI.RadTimePicker rtpTime;
        protected global::Belvovan.Lib.xcPanel pnlAll;
        protected global::Belvovan.Lib.xcLabel lblAlertTitle;
        protected global::Belvovan.Lib.xcLabel lblAlertType;
        protected global::Belvovan.Lib.xcLabel lblFrequency;
        protected global::Belvovan.Lib.xcLabel lblAlertTime;
        protected global::Belvovan.Lib.xcLabel lblUsers;
        protected global::Belvovan.Lib.xcLabel lblFilter;
        protected global::Belvovan.Lib.xcButton btnUpdate;
        protected global::Belvovan.Lib.xcButton btnCancel;
        protected global::System.Web.UI.WebControls.HiddenField hdSiteGuid;
        protected global::System.Web.UI.WebControls.HiddenField hdWebGuid;
        protected global::System.Web.UI.WebControls.HiddenField hdAlertGuid;
        protected global::System.Web.UI.WebControls.HiddenField hdEventType;
        protected global::System.Web.UI.WebControls.HiddenField hdFrequency;
        protected global::System.Web.UI.WebControls.HiddenField hdAlertType;
        protected global::System.Web.UI.WebControls.HiddenField hdAlertTime;
    }
}
