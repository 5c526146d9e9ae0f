// Stand-in for Telerik.Web.UI.RadRibbonBar (Telerik UI for ASP.NET AJAX): a ribbon built on ASP.NET's WebControl. LoadXml reads the RibbonBar/Tab/Group/Button/Menu/MenuItem document the product builds; the ribbon renders its tabs, groups and buttons (every attribute of an element is written on its HTML element) and raises ButtonClick or MenuItemClick when one posts back.
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Telerik.Web.UI
{
    public class RadRibbonBar : WebControl, IPostBackEventHandler
    {
        public RadRibbonBar()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public string Skin { get; set; }
        public RenderMode RenderMode { get; set; }
        public string OnClientButtonClicking { get; set; }
        public string OnClientMenuItemClicking { get; set; }

        public int SelectedTabIndex
        {
            get { object o = ViewState["SelectedTabIndex"]; return o == null ? 0 : (int)o; }
            set { ViewState["SelectedTabIndex"] = value; }
        }

        /// <summary>The ribbon's content, as the RibbonBar XML document last loaded.</summary>
        public string Xml
        {
            get { return (string)ViewState["Xml"] ?? ""; }
        }

        public event RibbonBarButtonClickEventHandler ButtonClick;
        public event RibbonBarMenuItemClickEventHandler MenuItemClick;

        public void LoadXml(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            ViewState["Xml"] = xml;
            XmlElement root = document.DocumentElement;
            if (root.HasAttribute("Skin")) Skin = root.GetAttribute("Skin");
            if (root.HasAttribute("Width")) Width = Unit.Parse(root.GetAttribute("Width"));
        }

        private XmlElement Root
        {
            get
            {
                if (Xml.Length == 0) return null;
                XmlDocument document = new XmlDocument();
                document.LoadXml(Xml);
                return document.DocumentElement;
            }
        }

        /// <summary>Argument: the element path of the clicked button or menu item, as child indexes joined by '.'.</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            XmlElement element = Root;
            if (element == null) return;
            foreach (string part in eventArgument.Split('.'))
            {
                int index;
                if (!int.TryParse(part, out index)) return;
                element = element.ChildNodes.OfType<XmlElement>().ElementAtOrDefault(index);
                if (element == null) return;
            }
            Dictionary<string, string> attributes = element.Attributes.Cast<XmlAttribute>().ToDictionary(a => a.Name, a => a.Value);
            RibbonBarItem item = new RibbonBarItem(element.GetAttribute("Text"), element.GetAttribute("Value"), attributes);
            if (element.Name == "MenuItem")
            {
                if (MenuItemClick != null) MenuItemClick(this, new RibbonBarMenuItemClickEventArgs(item, eventArgument));
            }
            else if (ButtonClick != null)
            {
                ButtonClick(this, new RibbonBarButtonClickEventArgs(item, eventArgument));
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, ("RadRibbonBar " + CssClass).Trim());
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            XmlElement root = Root;
            if (root == null) return;
            List<XmlElement> tabs = root.ChildNodes.OfType<XmlElement>().ToList();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rrbTabs");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            for (int t = 0; t < tabs.Count; t++)
            {
                // Tab headers carry no script or postback here, so only SelectedTabIndex set on
                // the server changes which tab's content is shown, whereas clicking a tab in
                // Telerik's ribbon switches to it.
                writer.AddAttribute(HtmlTextWriterAttribute.Class, t == SelectedTabIndex ? "rrbTab rrbSelected" : "rrbTab");
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.WriteEncodedText(tabs[t].GetAttribute("Text"));
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            for (int t = 0; t < tabs.Count; t++)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rrbTabContent");
                if (t != SelectedTabIndex) writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                RenderChildren(writer, tabs[t], t.ToString());
                writer.RenderEndTag();
            }
        }

        private void RenderChildren(HtmlTextWriter writer, XmlElement parent, string path)
        {
            List<XmlElement> children = parent.ChildNodes.OfType<XmlElement>().ToList();
            for (int i = 0; i < children.Count; i++)
            {
                XmlElement element = children[i];
                string childPath = path + "." + i;
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    if (attribute.Name != "Text" && attribute.Name != "ImageUrl") writer.AddAttribute(attribute.Name, attribute.Value);
                }
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rrb" + element.Name);
                if ((element.Name == "Button" || element.Name == "MenuItem") && Page != null)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:" + Page.ClientScript.GetPostBackEventReference(this, childPath));
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                }
                else
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                }
                if (element.HasAttribute("ImageUrl"))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveUrl(element.GetAttribute("ImageUrl")));
                    writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
                    writer.RenderBeginTag(HtmlTextWriterTag.Img);
                    writer.RenderEndTag();
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.WriteEncodedText(element.GetAttribute("Text"));
                writer.RenderEndTag();
                RenderChildren(writer, element, childPath);
                writer.RenderEndTag();
            }
        }
    }
}
