/*
 * A view implements this so a presenter can show status, set up, reset or fill its controls from
 * DeleteListsData, and validate them. It can also look up a local resource by key and culture.
 */
using Belvovan.CommonCore;
using cpPresenter.Presenter;
using galsaRio.Logic;
using System.Globalization;

namespace cpPresenter.IView
{
    public interface IDeleteListsView : Belvovan.CommonCore.xcIView
    {
        void SetStatus(string message);
        void InitControls();
        void ResetControls();
        void SetControls(DeleteListsData data);
        bool Validate();
        object GetLocalResourceObject(string resourceKey, CultureInfo culture);
    }

}
