// Stand-in for Telerik.Web.UI.RadButton (Telerik UI for ASP.NET AJAX): a button; here ASP.NET's Button, with the toggle and confirm settings the pages set.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadButton : Button
    {
        public string Skin { get; set; }
        public RenderMode RenderMode { get; set; }
        public bool AutoPostBack { get; set; } = true;
        public bool SingleClick { get; set; }
        public string SingleClickText { get; set; }
        public ButtonToggleType ToggleType { get; set; }
        public bool Checked
        {
            get { object o = ViewState["Checked"]; return o != null && (bool)o; }
            set { ViewState["Checked"] = value; }
        }
        public string Value { get; set; }
        public string GroupName { get; set; }
        public string NavigateUrl { get; set; }
        public string Target { get; set; }
        public string Icon { get; set; }
        public string Image { get; set; }
        public string OnClientClicking { get; set; }
        public string OnClientClicked { get; set; }

        /// <summary>
        /// NavigateUrl, Target, ToggleType, SingleClick, Icon, Image, OnClientClicked and
        /// AutoPostBack change nothing in the rendered button here, while in Telerik NavigateUrl
        /// turns the button into a link and ToggleType makes it a toggle button.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(OnClientClicking) && string.IsNullOrEmpty(OnClientClick))
            {
                OnClientClick = "if(window['" + OnClientClicking + "']){var a={_c:false,set_cancel:function(v){this._c=v;},get_cancel:function(){return this._c;}};window['" + OnClientClicking + "'](this,a);if(a._c){return false;}}";
            }
            base.AddAttributesToRender(writer);
        }
    }
}
