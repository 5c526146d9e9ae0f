// Stand-in for Telerik.Web.UI.RadContentTemplateTile (Telerik UI for ASP.NET AJAX): a tile showing the controls of its content template.
using System;
using System.Web.UI;

namespace Telerik.Web.UI
{
    [ParseChildren(true)]
    public class RadContentTemplateTile : RadBaseTile, INamingContainer
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateInstance(TemplateInstance.Single)]
        public ITemplate ContentTemplate { get; set; }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            if (ContentTemplate != null) ContentTemplate.InstantiateIn(this);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }
    }
}
