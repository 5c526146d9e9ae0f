// Stand-in for Telerik.Web.UI.RadMultiPage (Telerik UI for ASP.NET AJAX): a stack of page views of which only the selected one is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(false)]
    [PersistChildren(true)]
    public class RadMultiPage : WebControl
    {
        public RadMultiPage()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public int SelectedIndex
        {
            get { object o = ViewState["SelectedIndex"]; return o == null ? 0 : (int)o; }
            set { ViewState["SelectedIndex"] = value; }
        }

        public bool RenderSelectedPageOnly { get; set; }

        public IList<RadPageView> PageViews { get { return Controls.OfType<RadPageView>().ToList(); } }

        public RadPageView SelectedPageView { get { IList<RadPageView> views = PageViews; return SelectedIndex >= 0 && SelectedIndex < views.Count ? views[SelectedIndex] : null; } }

        public RadPageView FindPageViewByID(string id) { return PageViews.FirstOrDefault(v => v.ID == id); }

        /// <summary>
        /// Always renders only the selected view, whatever RenderSelectedPageOnly says. Telerik by
        /// default renders every view and hides the unselected ones.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            RadPageView selected = SelectedPageView;
            foreach (Control control in Controls)
            {
                if (!(control is RadPageView) || control == selected) control.RenderControl(writer);
            }
        }
    }
}
