// Stand-in for Telerik.Web.UI.RadTab (Telerik UI for ASP.NET AJAX): one tab of a tab strip.
using System;

namespace Telerik.Web.UI
{
    public class RadTab : ControlItem
    {
        private readonly RadTabCollection tabs = new RadTabCollection();

        public RadTab()
        {
        }

        public RadTab(string text)
            : base(text, text)
        {
        }

        public RadTab(string text, string value)
            : base(text, value)
        {
        }

        public RadTabCollection Tabs { get { return tabs; } }
        public string NavigateUrl { get; set; }
        public string PageViewID { get; set; }
        public int Index { get; internal set; }
    }
}
