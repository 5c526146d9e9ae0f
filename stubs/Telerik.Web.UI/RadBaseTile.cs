// Stand-in for Telerik.Web.UI.RadBaseTile (Telerik UI for ASP.NET AJAX): one tile of a tile list: a block with a name that posts back when clicked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public abstract class RadBaseTile : WebControl, IPostBackEventHandler
    {
        protected RadBaseTile()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public string Name { get { return (string)ViewState["Name"] ?? ""; } set { ViewState["Name"] = value; } }
        public TileShape Shape { get; set; }
        public string NavigateUrl { get; set; }
        public string Target { get; set; }
        public bool Selected { get; set; }
        public bool AutoPostBack { get; set; } = true;
        public string Value { get; set; }
        public string OnClientClicking { get; set; }

        public event EventHandler Click;

        public void RaisePostBackEvent(string eventArgument)
        {
            if (Click != null) Click(this, EventArgs.Empty);
            RadTileList list = TileList;
            if (list != null) list.RaiseTileClick(this);
        }

        internal RadTileList TileList
        {
            get
            {
                for (Control c = Parent; c != null; c = c.Parent)
                {
                    if (c is RadTileList) return (RadTileList)c;
                }
                return null;
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, ("rtlTile " + (Shape == TileShape.Wide ? "rtlWide " : "rtlSquare ") + CssClass).Trim());
            // Target is ignored: the tile always navigates in the same window, while Telerik opens
            // NavigateUrl in the window that Target names.
            if (!string.IsNullOrEmpty(NavigateUrl))
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "window.location.href='" + ResolveUrl(NavigateUrl) + "';");
            else if (Page != null && AutoPostBack)
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, Page.ClientScript.GetPostBackEventReference(this, ""));
            base.AddAttributesToRender(writer);
        }
    }
}
