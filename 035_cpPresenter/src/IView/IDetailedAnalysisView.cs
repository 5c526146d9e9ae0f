using Belvovan.CommonCore;
using galsaRio.Logic;

namespace cpPresenter.IView
{
    /// <summary>
    /// Detailed analysis view; it resets controls and fills them from PIIDetailedData.
    /// </summary>
    public interface IDetailedAnalysisView:xcIView
    {
        /// <summary>
        /// reset controls to initial default
        /// </summary>
        void ResetControls();

        /// <summary>
        /// Initialize controls
        /// </summary>
        void InitControls(bool isPostBack);

        void SetControls(PIIDetailedData data);
    }
}
