/*
 * View contract whose only member initializes the view's controls.
 */
using Belvovan.CommonCore;

namespace cpPresenter.IView
{
    public interface IDeleteSiteView : Belvovan.CommonCore.xcIView
    {
        void InitControls();
    }
}
