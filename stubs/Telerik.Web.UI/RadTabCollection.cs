// Stand-in for Telerik.Web.UI.RadTabCollection (Telerik UI for ASP.NET AJAX): the tabs of a tab strip.
using System.Collections.ObjectModel;
using System.Linq;

namespace Telerik.Web.UI
{
    public class RadTabCollection : Collection<RadTab>
    {
        public RadTab FindTabByValue(string value) { return this.FirstOrDefault(t => t.Value == value); }
        public RadTab FindTabByText(string text) { return this.FirstOrDefault(t => t.Text == text); }

        protected override void InsertItem(int index, RadTab item)
        {
            base.InsertItem(index, item);
            for (int i = 0; i < Count; i++) this[i].Index = i;
        }
    }
}
