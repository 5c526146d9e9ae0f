/*
 * Panel whose CSS class falls back to "Panel" when none is set; the control is passed to the
 * shared LibCommon.SetClass helper before prerender.
 */
using System;

namespace Belvovan.Lib
{
    [System.Web.UI.ToolboxData("<{0}:xcPanel runat=server></{0}:xcPanel>")]
    public class xcPanel : System.Web.UI.WebControls.Panel, IxcControl
    {
        /// <summary>
        /// Reading the class while it is empty stores the default, so the first read writes state
        /// and later reads return the stored value.
        /// </summary>
        public override string CssClass
        {
            get
            {
                if (base.CssClass == "")
                {
                    base.CssClass = GetDefaultClass();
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
            LibCommon.SetClass(this);
            base.OnPreRender(e);
        }

        protected override void RenderContents(System.Web.UI.HtmlTextWriter output)
        {
            base.RenderContents(output);
        }

        public string GetDefaultClass()
        {
            return "Panel";
        }
 }
}
