// Stand-in for Telerik.Web.UI.RadTimePicker (Telerik UI for ASP.NET AJAX): a time picker; the posted text is read back as a time of day on today's date.
using System;

namespace Telerik.Web.UI
{
    public class RadTimePicker : RadDatePicker
    {
        protected override string InputType { get { return "time"; } }

        protected override string Format { get { return "HH:mm"; } }
    

        private readonly TimeView timeView = new TimeView();

        public TimeView TimeView { get { return timeView; } }

        /// <summary>The time of day chosen; null while the input is empty.</summary>
        public TimeSpan? SelectedTime
        {
            get { return SelectedDate.HasValue ? SelectedDate.Value.TimeOfDay : (TimeSpan?)null; }
            set { SelectedDate = value.HasValue ? DateTime.Today.Add(value.Value) : (DateTime?)null; }
        }
    }
}
