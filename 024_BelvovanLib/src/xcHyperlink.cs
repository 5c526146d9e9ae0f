/*
 * Wraps the ASP.NET HyperLink so an unset CSS class falls back to the default "HyperLink" class,
 * which is stored on the first read of CssClass. Before the base pre-render step the control is
 * passed to LibCommon.SetClass; rendering and construction add nothing beyond the base control.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Belvovan.Lib
{
    [ToolboxData("<{0}:xcHyperLink runat=server></{0}:xcHyperLink>")]
    public class xcHyperLink : HyperLink, IxcControl
    {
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

        protected override void OnPreRender(System.EventArgs e)
        {
            LibCommon.SetClass(this);

            base.OnPreRender(e);
        }

        protected override void RenderContents(HtmlTextWriter output)
        {
            base.RenderContents(output);
        }

        /// <summary>
        /// Gets the default class.
        /// </summary>
        /// <returns></returns>
        public string GetDefaultClass()
        {
            return "HyperLink";
        }

        public xcHyperLink()
        {
        }
    }
}
