/*
 * Extends the Telerik RadComboBox with a fallback CSS class and with a skin, font and native
 * render mode applied at init; SortItems sorts the item collection in place.
 */
using Belvovan.CommonCore;
using System;
using System.Collections;
using Telerik.Web.UI;

/* This class is a simple extender of Rad ComboBox. 
 */ 
namespace Belvovan.Lib
{
    [System.Web.UI.ToolboxData("<{0}:xcDropDownList runat=server></{0}:xcDropDownList>")]
    public partial class xcDropDownList : RadComboBox, IxcControl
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
        /// <summary>
        /// Base init runs first, then the skin, font and render mode are set, so these values
        /// override whatever base init left in place.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            
            //skin
            LibCommon.setSkin(this, "DROPDOWNSKIN", "Vista");

            // Font names given in markup are kept; the shared helper fills them in only when the
            // list is empty.
            if (Font.Names.Length == 0)
                LibCommon.SetFontNames(Font); 
            
            // Forced on every init, so a render mode set in markup is replaced here.
            RenderMode = RenderMode.Native;
        }

        protected override void OnPreRender(EventArgs e)
        {            
                       
                base.OnPreRender(e);
        }

        protected override void RenderContents(System.Web.UI.HtmlTextWriter output)
        {
            base.RenderContents(output);
        }

        //No jumble around - sorting done on original set then stayed that way
        public void SortItems()
        {
            Items.Sort();
        }

        private partial class ListItemComparer : IComparer
        {
            
        }

        public string GetDefaultClass()
        {
            return "DropDown";
        }
    }
}
