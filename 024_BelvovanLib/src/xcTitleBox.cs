/*
 * Composite control rendered as a table: a header row holds a title label and a body row holds the
 * template content. CreateChildControls builds the label and a placeholder and instantiates
 * ItemTemplate into the placeholder, so the template has to be set before child controls are
 * built. When ToggleControlEnabled is on and the browser reports script support, PreRender
 * registers a toggle function shared by the page and a script for each control that adds an arrow
 * to the header and slides the body on header clicks.
 */
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace Belvovan.Lib
{
    public class xcTitleBox : CompositeControl
    {
        #region Constants
        public const string NewLine = "\r\n";
        #endregion

        #region Fields
        private xcLabel _titleLabel;
        private PlaceHolder _placeHolder;
        private Unit _width = Unit.Percentage(100);
        #endregion

        #region Public Properties
        /// <summary>
        /// Both accessors call EnsureChildControls, so the label exists even when Title is used
        /// before the control tree is built.
        /// </summary>
        public string Title
        {
            get
            {
                this.EnsureChildControls();
                return this._titleLabel.Text;
            }
            set
            {
                this.EnsureChildControls();
                this._titleLabel.Text = value;
            }
        }

        [Category("Behavior")]
        [DefaultValue(false)]
        [Description("When set to true, javascript enabling toggle of control.")]
        public virtual bool ToggleControlEnabled
        {
            get
            {
                // Unset reads as false, matching the declared default.
                return ViewState["ToggleControlEnabled"] != null &&
                    (bool)ViewState["ToggleControlEnabled"];
            }
            set
            {
                ViewState["ToggleControlEnabled"] = value;
            }
        }

        /// <summary>
        /// Check to determine if browser supports EcmaScript or Javascript.
        /// </summary>
        private bool BrowserSupportsJavascript
        {
            get
            {
                // Any reported EcmaScript major version of 1 or higher counts as script support.
                return Context.Request.Browser.EcmaScriptVersion.Major >= 1;
            }
        }
        #endregion

        #region Private Methods

        private void RegisterClientScriptBlock()
        {
            // The shared function and class-name variables go out under one fixed key. The script
            // for each control is keyed by ClientID, so several title boxes on a page each get
            // their own.
            if (!Page.ClientScript.IsClientScriptBlockRegistered("xcTitleBox_NoDuplicateScript"))
            {
                Page.ClientScript.RegisterClientScriptBlock(
                    GetType(), "xcTitleBox_NoDuplicateScript", NoDuplicateScript(), true);
            }
            Page.ClientScript.RegisterClientScriptBlock(GetType(),
                "xcTitleBox_" + ClientID, MultiControlScript(), true);
        }

        /// <summary>
        /// Create javascript for a control to expand and collapse.
        /// </summary>
        private string MultiControlScript()
        {
            // Every __ID__ becomes the ClientID, so "__ID___Arrows" turns into "box1_Arrows" for a
            // ClientID of box1. The script uses jQuery, the _close variable and xcTitleBoxToggle
            // from NoDuplicateScript. It adds the arrow to the first cell and binds clicks on the
            // first row.
            return @"$(document).ready(function() {
$(""#__ID__ td:first"").append(""<div id=\""__ID___Arrows\"" class=\""""+ _close +""\""></div>"");
$( ""#__ID__ tr:first"").on(""click"",function() {
xcTitleBoxToggle(""#__ID__"", ""#__ID___Arrows"");
});
});
".Replace("__ID__", ClientID);
        }

        /// <summary>
        /// Create javascript used only once during page processing.
        /// </summary>
        private string NoDuplicateScript()
        {
            // Slides every td with class xcTitleBoxBody, then swaps the arrow between the close
            // and expand classes. New arrows start with the close class.
            return @"var _close = ""xcTitleBoxArrowClose"";
var _open = ""xcTitleBoxArrowExpand"";
function xcTitleBoxToggle(parentElement, toggleElement) {
$(parentElement).find(""td.xcTitleBoxBody"").slideToggle(""fast"", function() {
var hasClass = $(toggleElement).hasClass(_close);
var old = hasClass ? _close : _open;
var current = hasClass ? _open : _close;
$(toggleElement).removeClass(old).addClass(current);
});
}";
        }
        #endregion

        #region Overridden Methods
        protected override void OnPreRender(EventArgs e)
        {
            // Both conditions must hold; otherwise no script is registered and the box renders
            // without arrow or toggle.
            if (BrowserSupportsJavascript && ToggleControlEnabled)
            {
                RegisterClientScriptBlock();
            }
            base.OnPreRender(e);
        }

        private System.Web.UI.ITemplate _itemTemplate;

        /// <summary>
        /// Filled from inner markup. TemplateContainer makes binding expressions inside the
        /// template resolve against this title box.
        /// </summary>
        [TemplateContainer(typeof(xcTitleBox)),
        PersistenceMode(PersistenceMode.InnerProperty)]

        public System.Web.UI.ITemplate ItemTemplate
        {
            get { return _itemTemplate; }
            set { _itemTemplate = value; }
        }


        /// <summary>
        /// The fixed IDs are prefixed with this control's naming, so each child's client id stays
        /// stable from one render to the next.
        /// </summary>
        protected override void CreateChildControls()
        {
            this._titleLabel = new xcLabel();
            this._titleLabel.ID = "xcTitleLabelId";

            this.Controls.Add(this._titleLabel);

            this._placeHolder = new PlaceHolder();
            this._placeHolder.ID = "xcPlaceHolderId";
            this.Controls.Add(this._placeHolder);

            // A missing template leaves the placeholder empty and the body row renders with no
            // content.
            if (_itemTemplate != null)
                _itemTemplate.InstantiateIn(_placeHolder);
        }

        /// <summary>
        /// Writes a tbody with two rows inside the table tag that TagKey produces. Each
        /// AddAttribute call applies to the next tag opened, so the header class lands on the first
        /// td, not the tr. That first td and first tr are what the client script uses.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Tbody);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            writer.AddAttribute(HtmlTextWriterAttribute.Class,
                "xcTitleBoxHeader");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.AddAttribute(HtmlTextWriterAttribute.Class,
                "xcTitleBoxLabel");
            this._titleLabel.RenderControl(writer);
            writer.RenderEndTag();
            writer.RenderEndTag();

            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            // Put on the body td; the toggle script finds the body by td.xcTitleBoxBody, so
            // renaming the class breaks collapsing.
            writer.AddAttribute(HtmlTextWriterAttribute.Class,
                "xcTitleBoxBody");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            this._placeHolder.RenderControl(writer);
            writer.RenderEndTag();
            writer.RenderEndTag();

            writer.RenderEndTag();
        }

        /// <summary>
        /// Spacing, padding and the xcTitleBoxStyle class are added before base, so they land on
        /// the outer table tag along with the base attributes.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing,
                "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding,
                "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Class,
                "xcTitleBoxStyle");

            base.AddAttributesToRender(writer);
        }

        /// <summary>
        /// Makes the outer tag a table, so the tbody and rows from RenderContents sit inside it.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Table;
            }
        }
        #endregion
    }
}
