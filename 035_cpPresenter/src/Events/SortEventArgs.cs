/*
 * Event data carrying a sort order string, a column name, and a page index and size.
 */
using System;

namespace cpPresenter.Events
{
    public class SortEventArgs : EventArgs
    {
        public string SortOrder { get; set; }
        public string Column { get; set; }
        public int CurrentPageIndex { get; set; }
        public int PageSize { get; set; }
    }
}
