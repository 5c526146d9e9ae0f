using Belvovan.CommonCore;
using System.Collections.Generic;

namespace cpPresenter.IView
{
    /// <summary>
    /// Compliance profile manager view. The presenter reads control values by control name and
    /// takes page errors from a dictionary.
    /// </summary>
    public interface IComplianceProfileMgrView : xcIView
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
