// Stand-in for Telerik.Web.UI.AjaxUpdatedControl (Telerik UI for ASP.NET AJAX): a control refreshed by an AJAX request.
using System;

namespace Telerik.Web.UI
{
    public class AjaxUpdatedControl
    {
        public AjaxUpdatedControl()
        {
        }

        public AjaxUpdatedControl(string controlId, string loadingPanelId)
        {
            ControlID = controlId;
            LoadingPanelID = loadingPanelId;
        }

        public string ControlID { get; set; }
        public string LoadingPanelID { get; set; }
    }
}
