/*
 * A view implements this so a controller can show status, optionally with elapsed time, finalize a
 * task and read the selected tree nodes.
 */
using System;
using System.Collections.Generic;
using galsaRio.Logic;
using Belvovan.CommonCore;

namespace cpPresenter.IView
{
    public interface IAdminActionsView : Belvovan.CommonCore.xcIView
    {
        void SetStatus(string status);
        void SetStatus(string status, TimeSpan timeelapsed);
        void FinalizeTask(bool showrunResults, string status);

        List<PTTreeNode> SelectionList { get; }
    }
}
