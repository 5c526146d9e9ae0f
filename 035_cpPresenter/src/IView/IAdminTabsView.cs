/*
 * A view implements this so a controller can show status, optionally with elapsed time, and
 * finalize a task.
 */
using System;

namespace cpPresenter.IView
{
    public interface IAdminTabsView : Belvovan.CommonCore.xcIView
    {
        void SetStatus(string status);
        void SetStatus(string status, TimeSpan timeelapsed);
        void FinalizeTask(bool showrunResults, string status);
    }
}
