/*
 * Event data holding one flag that tells the handler whether the operation is scheduled.
 */
using System;

namespace cpPresenter.IView
{
    public class ScheduleGetParmsXMLEventArgs : EventArgs
    {
        public bool IsScheduled { get; set; }

        public ScheduleGetParmsXMLEventArgs(bool isScheduled)
        {
            this.IsScheduled = isScheduled;
        }


    }
}
