/*
 * Event data holding a page index, a page size and an export flag.
 */
using System;

namespace cpPresenter.Events
{
    public class NeedDataSourceEventArgs: EventArgs
    {
        public int CurrentPageIndex { get; set; }
        public int PageSize { get; set; }
        public bool IsToExport { get; set; }
    }
}
