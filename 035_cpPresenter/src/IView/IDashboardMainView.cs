/*
 * View contract whose only member initializes controls given the postback flag.
 */
using Belvovan.CommonCore;

namespace cpPresenter.IView
{
    public interface IDashboardMainView : xcIView
    {
        void InitControls(bool isPostBack);
    }
}
