// Stand-in for Telerik.Web.UI.SelectedDateChangedEventArgs (Telerik UI for ASP.NET AJAX): the old and new date of a date picker.
using System;

namespace Telerik.Web.UI
{
    public class SelectedDateChangedEventArgs : EventArgs
    {
        public SelectedDateChangedEventArgs(DateTime? oldDate, DateTime? newDate)
        {
            OldDate = oldDate;
            NewDate = newDate;
        }

        public DateTime? OldDate { get; private set; }
        public DateTime? NewDate { get; private set; }
    }
}
