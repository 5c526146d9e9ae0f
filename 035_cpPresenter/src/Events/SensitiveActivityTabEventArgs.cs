/*
 * Event data carrying one tab index, set by the constructor and still settable afterwards.
 */
using System;

namespace cpPresenter.Events
{
    public class SensitiveActivityTabEventArgs : EventArgs
    {
        public SensitiveActivityTabEventArgs(int tabIndex)
        {
            TabIndex = tabIndex;
        }

        public int TabIndex { get; set; }

    }
}
