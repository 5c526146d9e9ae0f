using galsaRio.Logic;

namespace cpPresenter.IView
{
    /// <summary>
    /// Contract for submitting a personal-data analysis. InitControls takes the postback flag, and
    /// ResetControls clears the form only after a successful submission.
    /// </summary>
    public interface ISubmitPIIAnalysisView : Belvovan.CommonCore.xcIView
    {
        /// <summary>
        /// Reset the controls after a successful submission.
        /// </summary>
        void ResetControls();

        /// <summary>
        /// Initialize the Submit PII Analysis view control.
        /// </summary>
        /// <param name="isPostBack">Indicates if the page has been loaded after a postback.</param>
        void InitControls(bool isPostBack);

        /// <summary>
        /// Set the controls with the values.
        /// </summary>
        /// <param name="data">Values to set the controls with.</param>
        void SetControls(PIIAnalysisData data);
    }
}
