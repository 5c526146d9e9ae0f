/*
 * A view implements this so a presenter can set up, reset or fill its controls from
 * DuplicatePermLevelsData, list permission level names and set the source label.
 */
using System.Collections.Generic;
using Belvovan.CommonCore;
using cpPresenter.Presenter;
using galsaRio.Logic;

namespace cpPresenter.IView
{
    public interface IDuplicatePermLevelsView : Belvovan.CommonCore.xcIView
    {
        void InitControls();
        void ResetControls();
        void SetControls(DuplicatePermLevelsData data);
        void SetPermLevels(List<string> list);
        void SetSourceLabel();
    }
}
