using System.Collections.Generic;
using System.Linq;

using galsaRio.Logic;

namespace cpPresenter.IView
{
    /// <summary>
    /// Contract a presenter uses to drive the Provision Manager screen. Values are read by control
    /// name and come back as object, so callers must cast to whatever type that control holds.
    /// </summary>
    public interface IProvisionMgrView : Belvovan.CommonCore.xcIView
    {
        /// <summary>
        /// Initialize the Provision Manager view control.
        /// </summary>
         void InitControls();

        /// <summary>
        /// Get the values from the control.
        /// </summary>
        /// <param name="controlname">Control we want to get the values from.</param>
        /// <returns>Values on the control.</returns>
         object GetControlValues(string controlname);

        /// <summary>
        /// Get the message associated to any field required on the page.
        /// </summary>
        /// <returns>Dictionary with page errors.</returns>
         Dictionary<string, string> GetPageErrorMessages();
        
    }
}
