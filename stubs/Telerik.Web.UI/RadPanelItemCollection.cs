// Stand-in for Telerik.Web.UI.RadPanelItemCollection (Telerik UI for ASP.NET AJAX): the items of a panel bar.
using System.Collections.ObjectModel;
using System.Linq;

namespace Telerik.Web.UI
{
    public class RadPanelItemCollection : Collection<RadPanelItem>
    {
        public RadPanelItem FindItemByValue(string value) { return this.FirstOrDefault(i => i.Value == value); }
        public RadPanelItem FindItemByText(string text) { return this.FirstOrDefault(i => i.Text == text); }
    }
}
