// Stand-in for Telerik.Web.UI.AjaxSetting (Telerik UI for ASP.NET AJAX): which controls one AJAX-initiating control updates.
using System.Collections.Generic;

namespace Telerik.Web.UI
{
    public class AjaxSetting
    {
        private readonly List<AjaxUpdatedControl> updatedControls = new List<AjaxUpdatedControl>();

        public string AjaxControlID { get; set; }
        public List<AjaxUpdatedControl> UpdatedControls { get { return updatedControls; } }
    }
}
