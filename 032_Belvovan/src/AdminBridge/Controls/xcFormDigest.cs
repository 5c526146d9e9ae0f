/*
 * Acts as a SharePoint form digest control, but runs its pre-render step and writes markup only
 * when SPAccessC.isClientOM is false; otherwise it outputs nothing.
 */
using System;
using Microsoft.SharePoint.WebControls;
using Belvovan.SPAccessCore;

namespace Belvovan.AdminBridge.Controls
{
    public class xcFormDigest : FormDigest
    {
        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            if (!SPAccessC.isClientOM)
            {
                base.Render(output);
            }
        }
        protected override void OnPreRender(EventArgs e)
        {
            if (!SPAccessC.isClientOM)
            {
                base.OnPreRender(e);
            }
        }

    }
}
