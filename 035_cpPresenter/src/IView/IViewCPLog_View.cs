/*
 * Declares a log view contract that presenters initialize, reset, validate and fill from an
 * ILogFile.
 */
using Belvovan.Core.Logic.CPLog;

namespace cpPresenter.IView
{
    public interface IViewCPLog_View : Belvovan.CommonCore.xcIView
    {
        void InitView();
        void ResetView();
        bool Validate();
        void SetView(ILogFile log);
    }
}
