// Stand-in for Telerik.Web.UI.RadDateTimePicker (Telerik UI for ASP.NET AJAX): a date and time picker; the posted text is read back as a date and time.
using System;

namespace Telerik.Web.UI
{
    public class RadDateTimePicker : RadDatePicker
    {
        protected override string InputType { get { return "datetime-local"; } }

        protected override string Format { get { return "yyyy-MM-ddTHH:mm"; } }
    }
}
