namespace xcAdmin
{
    public partial class ScheduleTaskDetail
    {
        protected global::System.Web.UI.UpdatePanel updSchedOnly;
        protected global::Belvovan.Lib.xcPanel SchedStuff;
        protected global::Belvovan.Lib.xcLabel lblScheduleDetails;
        protected global::Belvovan.Lib.xcLabel lblStart;
        protected global::Belvovan.Lib.xcDateTimePicker dtStart;
        protected global::Belvovan.Lib.xcCheckBox cbActive;
        protected global::Belvovan.Lib.xcCheckBox cbRecurring;
        protected global::Belvovan.Lib.xcLabel lblInterval;
        protected global::Belvovan.Lib.xcNumericTextBox txtInterval;
        protected global::Belvovan.Lib.xcDropDownList ddIntervalType;
        protected global::Belvovan.Lib.xcCheckBox cbExpire;
        protected global::Belvovan.Lib.xcDateTimePicker dtEnd;
        protected global::Belvovan.Lib.xcCheckBox cbRepeat;
        protected global::Belvovan.Lib.xcDropDownList comboRepeat;
        protected global::Belvovan.Lib.xcLabel lblDurarionRepeat;
        protected global::Belvovan.Lib.xcDropDownList comboDurarionRepeat;
        protected global::System.Web.UI.UpdatePanel updButtons;
        protected global::Belvovan.Lib.xcButton btnUpdate;
    }
}
