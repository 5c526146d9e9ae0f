// Stand-in for Telerik.Web.UI.RadMenu (Telerik UI for ASP.NET AJAX): a menu built on ASP.NET's WebControl: it renders its items as nested HTML lists of links and raises ItemClick when one posts back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true, "Items")]
    [PersistChildren(false)]
    public class RadMenu : WebControl, IPostBackEventHandler, IRadMenuItemContainer
    {
        private readonly RadMenuItemCollection items;
    private readonly AnimationSettings expandAnimation = new AnimationSettings();
    private readonly AnimationSettings collapseAnimation = new AnimationSettings();

        public RadMenu()
            : base(HtmlTextWriterTag.Div)
        {
            items = new RadMenuItemCollection(this);
        }

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public RadMenuItemCollection Items { get { return items; } }

        public string Skin { get; set; }
        public RenderMode RenderMode { get; set; }
        public bool ClickToOpen { get; set; }
        public Orientation Flow { get; set; }
        public string OnClientItemClicking { get; set; }
        public string OnClientItemClicked { get; set; }
        public string OnClientShowing { get; set; }
        public event RadMenuEventHandler ItemClick;

        public IList<RadMenuItem> GetAllItems()
        {
            List<RadMenuItem> all = new List<RadMenuItem>();
            Collect(items, all);
            return all;
        }

        private static void Collect(RadMenuItemCollection list, List<RadMenuItem> all)
        {
            foreach (RadMenuItem item in list)
            {
                all.Add(item);
                Collect(item.Items, all);
            }
        }

        public RadMenuItem FindItemByValue(string value) { return GetAllItems().FirstOrDefault(i => i.Value == value); }
        public RadMenuItem FindItemByText(string text) { return GetAllItems().FirstOrDefault(i => i.Text == text); }

        public void RaisePostBackEvent(string eventArgument)
        {
            RadMenuItem item = FindItemByValue(eventArgument);
            if (item != null && ItemClick != null) ItemClick(this, new RadMenuEventArgs(item));
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), SaveItems(items));
        }

        private static object[] SaveItems(RadMenuItemCollection list)
        {
            return list.Select(i => (object)new object[] { i.Text, i.Value, i.NavigateUrl, i.Enabled, i.Visible, i.IsSeparator, i.ImageUrl, SaveItems(i.Items) }).ToArray();
        }

        private static void LoadItems(RadMenuItemCollection list, object[] saved)
        {
            list.Clear();
            foreach (object[] s in saved)
            {
                RadMenuItem item = new RadMenuItem((string)s[0]) { Value = (string)s[1], NavigateUrl = (string)s[2], Enabled = (bool)s[3], Visible = (bool)s[4], IsSeparator = (bool)s[5], ImageUrl = (string)s[6] };
                list.Add(item);
                LoadItems(item.Items, (object[])s[7]);
            }
        }

        protected override void LoadViewState(object savedState)
        {
            Pair pair = savedState as Pair;
            if (pair == null) { base.LoadViewState(savedState); return; }
            base.LoadViewState(pair.First);
            if (pair.Second != null) LoadItems(items, (object[])pair.Second);
        }

        /// <summary>
        /// Writes only the id, the class and a hidden display rule, without calling the base
        /// method, so Width, Height and other Style entries set on the control are not rendered
        /// here, unlike Telerik's menu, which applies them.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, ("RadMenu " + CssClass).Trim());
            if (!Visible || Style["display"] == "none") writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
        }

        /// <summary>
        /// Writes every level of items as nested lists that are all present in the markup at once.
        /// Telerik's menu opens submenus on hover or click with client script. ClickToOpen, Flow,
        /// ExpandAnimation, CollapseAnimation and the client event names are ignored here.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderItems(writer, items);
        }

        private void RenderItems(HtmlTextWriter writer, RadMenuItemCollection list)
        {
            if (list.Count == 0) return;
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (RadMenuItem item in list)
            {
                if (!item.Visible) continue;
                writer.AddAttribute("data-value", item.Value ?? "");
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                if (item.IsSeparator)
                {
                    writer.Write("<hr />");
                }
                else
                {
                    if (!string.IsNullOrEmpty(item.NavigateUrl))
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, ResolveUrl(item.NavigateUrl));
                    else if (Page != null && item.Enabled && item.PostBack)
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:" + Page.ClientScript.GetPostBackEventReference(this, item.Value ?? item.Text));
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.WriteEncodedText(item.Text ?? "");
                    writer.RenderEndTag();
                }
                RenderItems(writer, item.Items);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    

        public AnimationSettings ExpandAnimation { get { return expandAnimation; } }
        public AnimationSettings CollapseAnimation { get { return collapseAnimation; } }
        public object DataSource { get; set; }
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        public string DataNavigateUrlField { get; set; }
        public string DataFieldID { get; set; }
        public string DataFieldParentID { get; set; }

        /// <summary>The item last clicked.</summary>
        public RadMenuItem SelectedItem
        {
            get { string value = (string)ViewState["SelectedValue"]; return value == null ? null : FindItemByValue(value); }
        }

        /// <summary>Builds the items from an XML document of nested Item elements (attributes Text, Value, NavigateUrl, ImageUrl, IsSeparator).</summary>
        public void LoadXml(string xml)
        {
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.LoadXml(xml);
            items.Clear();
            LoadXmlItems(items, document.DocumentElement);
        }

        private static void LoadXmlItems(RadMenuItemCollection list, System.Xml.XmlElement parent)
        {
            foreach (System.Xml.XmlElement element in parent.ChildNodes.OfType<System.Xml.XmlElement>())
            {
                RadMenuItem item = new RadMenuItem(element.GetAttribute("Text"));
                if (element.HasAttribute("Value")) item.Value = element.GetAttribute("Value");
                if (element.HasAttribute("NavigateUrl")) item.NavigateUrl = element.GetAttribute("NavigateUrl");
                if (element.HasAttribute("ImageUrl")) item.ImageUrl = element.GetAttribute("ImageUrl");
                item.IsSeparator = element.GetAttribute("IsSeparator").Equals("true", StringComparison.OrdinalIgnoreCase);
                foreach (System.Xml.XmlAttribute attribute in element.Attributes)
                {
                    if (attribute.Name != "Text" && attribute.Name != "Value" && attribute.Name != "NavigateUrl" && attribute.Name != "ImageUrl" && attribute.Name != "IsSeparator")
                        item.Attributes[attribute.Name] = attribute.Value;
                }
                list.Add(item);
                LoadXmlItems(item.Items, element);
            }
        }

        /// <summary>Builds the items from DataSource: a flat list, or a tree when DataFieldID and DataFieldParentID are set.</summary>
        public override void DataBind()
        {
            base.DataBind();
            if (DataSource == null) return;
            System.Collections.IEnumerable rows = DataSource is System.Data.DataTable ? ((System.Data.DataTable)DataSource).DefaultView : DataSource as System.Collections.IEnumerable;
            if (rows == null) return;
            items.Clear();
            Dictionary<string, RadMenuItem> byId = new Dictionary<string, RadMenuItem>();
            List<KeyValuePair<RadMenuItem, string>> parents = new List<KeyValuePair<RadMenuItem, string>>();
            foreach (object row in rows)
            {
                RadMenuItem item = new RadMenuItem(Convert.ToString(DataBinder.GetPropertyValue(row, DataTextField ?? "")));
                if (!string.IsNullOrEmpty(DataValueField)) item.Value = Convert.ToString(DataBinder.GetPropertyValue(row, DataValueField));
                if (!string.IsNullOrEmpty(DataNavigateUrlField)) item.NavigateUrl = Convert.ToString(DataBinder.GetPropertyValue(row, DataNavigateUrlField));
                item.DataItem = row;
                string parentId = string.IsNullOrEmpty(DataFieldParentID) ? null : Convert.ToString(DataBinder.GetPropertyValue(row, DataFieldParentID));
                if (!string.IsNullOrEmpty(DataFieldID)) byId[Convert.ToString(DataBinder.GetPropertyValue(row, DataFieldID))] = item;
                parents.Add(new KeyValuePair<RadMenuItem, string>(item, parentId));
            }
            foreach (KeyValuePair<RadMenuItem, string> pair in parents)
            {
                RadMenuItem parent;
                if (!string.IsNullOrEmpty(pair.Value) && byId.TryGetValue(pair.Value, out parent)) parent.Items.Add(pair.Key);
                else items.Add(pair.Key);
            }
        }
    }
}
