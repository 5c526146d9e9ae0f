using Belvovan.CommonCore;
using System.Collections.Generic;

namespace cpPresenter.IView
{
    /// <summary>
    /// Anomalous activity view. The presenter reads control values by control name and takes the
    /// error messages from a dictionary.
    /// </summary>
    public interface IAnomalousActivityView : xcIView
    {
        /// <summary>
        /// Initialize controls
        /// </summary>
        void InitControls();

        /// <summary>
        /// Get page controls value
        /// </summary>
        /// <param name="controlname">name of control</param>
        /// <returns></returns>
        object GetControlValues(string controlname);

        /// <summary>
        /// Get Error Messages
        /// </summary>
        /// <returns>Error message dictionary as Dictionary<string, string></returns>
        Dictionary<string, string> GetPageErrorMessages();
    }
}
