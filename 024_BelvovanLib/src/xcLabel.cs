/*
 * A label whose CSS class falls back to a fixed default name when none is set. It also passes
 * itself to LibCommon.SetClass just before the base pre-render step runs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace Belvovan.Lib
{
    [ToolboxData("<{0}:xcLabel runat=server></{0}:xcLabel>")]
    public class xcLabel : Label, IxcControl
    {
        public override string CssClass
        {
            get
            {
                // When the class is empty, the default is written back into the base control, so
                // reading the property changes it and later reads and rendering see the default.
                if (base.CssClass.Equals(""))
                {
                    base.CssClass = this.GetDefaultClass();
                }
                return base.CssClass;
            }

            set
            {
                base.CssClass = value;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Runs ahead of base.OnPreRender, so whatever LibCommon.SetClass sets is already in
            // place for the base step and for rendering.
            LibCommon.SetClass(this);
            base.OnPreRender(e);
        }

        protected override void RenderContents(HtmlTextWriter output)
        {
            base.RenderContents(output);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        public string GetDefaultClass()
        {
            return "Label";
        }
    }
}
