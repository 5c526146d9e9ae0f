// Stand-in for Telerik.Web.UI.RadPageView (Telerik UI for ASP.NET AJAX): one page of a multi-page; only the selected one is rendered.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadPageView : Panel
    {
        public string ContentUrl { get; set; }
        public bool Selected
        {
            get { RadMultiPage owner = Parent as RadMultiPage; return owner != null && owner.SelectedPageView == this; }
            set { RadMultiPage owner = Parent as RadMultiPage; if (value && owner != null) owner.SelectedIndex = owner.PageViews.IndexOf(this); }
        }
        public int Index { get { RadMultiPage owner = Parent as RadMultiPage; return owner == null ? -1 : owner.PageViews.IndexOf(this); } }
    }
}
