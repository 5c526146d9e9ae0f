// Stand-in for Telerik.Web.UI.RadPanelBar (Telerik UI for ASP.NET AJAX): a panel bar: a list of items, each a header over its content.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true, "Items")]
    [PersistChildren(false)]
    public class RadPanelBar : WebControl
    {
        private readonly RadPanelItemCollection items = new RadPanelItemCollection();

        public RadPanelBar()
            : base(HtmlTextWriterTag.Ul)
        {
        }

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public RadPanelItemCollection Items { get { return items; } }

        public string Skin { get; set; }
        /// <summary>
        /// ExpandMode, AllowCollapseAllItems and PersistStateInCookie are only stored here: nothing
        /// limits how many items are expanded or keeps their state in a cookie, as Telerik's panel
        /// bar does.
        /// </summary>
        public PanelBarExpandMode ExpandMode { get; set; }
        public bool AllowCollapseAllItems { get; set; }
        public bool PersistStateInCookie { get; set; }

        public RadPanelItem FindItemByValue(string value) { EnsureChildControls(); return AllItems(items).FirstOrDefault(i => i.Value == value); }
        public RadPanelItem FindItemByText(string text) { EnsureChildControls(); return AllItems(items).FirstOrDefault(i => i.Text == text); }

        private static IEnumerable<RadPanelItem> AllItems(RadPanelItemCollection list)
        {
            foreach (RadPanelItem item in list)
            {
                yield return item;
                foreach (RadPanelItem child in AllItems(item.Items)) yield return child;
            }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            foreach (RadPanelItem item in items) Controls.Add(item);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, ("RadPanelBar " + CssClass).Trim());
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
        }
    }
}
