// Stand-in for Telerik.Web.UI.AjaxSettingsCollection (Telerik UI for ASP.NET AJAX): the AJAX settings of a manager: which control updates which.
using System.Collections.ObjectModel;
using System.Linq;
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class AjaxSettingsCollection : Collection<AjaxSetting>
    {
        public void AddAjaxSetting(Control ajaxifiedControl, Control updatedControl)
        {
            AddAjaxSetting(ajaxifiedControl, updatedControl, null);
        }

        public void AddAjaxSetting(Control ajaxifiedControl, Control updatedControl, RadAjaxLoadingPanel loadingPanel)
        {
            AjaxSetting setting = this.FirstOrDefault(s => s.AjaxControlID == ajaxifiedControl.ID);
            if (setting == null)
            {
                setting = new AjaxSetting { AjaxControlID = ajaxifiedControl.ID };
                Add(setting);
            }
            setting.UpdatedControls.Add(new AjaxUpdatedControl(updatedControl.ID, loadingPanel == null ? null : loadingPanel.ID));
        }
    }
}
