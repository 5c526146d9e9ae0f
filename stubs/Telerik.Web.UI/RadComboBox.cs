// Stand-in for Telerik.Web.UI.RadComboBox (Telerik UI for ASP.NET AJAX): a combo box built on ASP.NET's DataBoundControl: it binds items from DataTextField/DataValueField, renders an HTML select of its items, reads the posted choice back and raises SelectedIndexChanged (posting back at once when AutoPostBack is set).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true, "Items")]
    [PersistChildren(false)]
    public class RadComboBox : DataBoundControl, IPostBackDataHandler
    {
        private readonly RadComboBoxItemCollection items;
        private string oldText;
        private string oldValue;

        public RadComboBox()
        {
            items = new RadComboBoxItemCollection(this);
        }

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public RadComboBoxItemCollection Items { get { return items; } }

        public string DataTextField { get { return (string)ViewState["DataTextField"] ?? ""; } set { ViewState["DataTextField"] = value; } }
        public string DataValueField { get { return (string)ViewState["DataValueField"] ?? ""; } set { ViewState["DataValueField"] = value; } }
        public string DataTextFormatString { get; set; }
        public bool AppendDataBoundItems { get; set; }
        public bool AutoPostBack { get { object o = ViewState["AutoPostBack"]; return o != null && (bool)o; } set { ViewState["AutoPostBack"] = value; } }
        public bool AllowCustomText { get; set; }
        public bool MarkFirstMatch { get; set; }
        public bool CheckBoxes { get; set; }
        public bool EnableLoadOnDemand { get; set; }
        public bool CausesValidation { get; set; } = true;
        public string ValidationGroup { get; set; }
        public string EmptyMessage { get; set; }
        public string Skin { get; set; }
        public RenderMode RenderMode { get; set; }
        public RadComboBoxSort Sort { get; set; }
        public bool SortCaseSensitive { get; set; }
        public Unit DropDownWidth { get; set; }
        public Unit MaxHeight { get; set; }
        public RadComboBoxFilter Filter { get; set; }
        public string OnClientSelectedIndexChanged { get; set; }
        public string OnClientSelectedIndexChanging { get; set; }
        public string OnClientItemsRequesting { get; set; }
        public string OnClientDropDownClosed { get; set; }

        public event RadComboBoxSelectedIndexChangedEventHandler SelectedIndexChanged;
        public event RadComboBoxItemsRequestedEventHandler ItemsRequested;
        public event RadComboBoxItemEventHandler ItemDataBound;
        public event EventHandler TextChanged;

        public int SelectedIndex
        {
            get
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].Selected) return i;
                }
                return -1;
            }
            set
            {
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].Selected = i == value;
                }
            }
        }

        public RadComboBoxItem SelectedItem
        {
            get { int index = SelectedIndex; return index < 0 ? null : items[index]; }
        }

        /// <summary>The chosen item's value; setting it chooses the item with that value.</summary>
        public string SelectedValue
        {
            get { RadComboBoxItem item = SelectedItem; return item == null ? "" : item.Value; }
            set { SelectedIndex = items.FindItemIndexByValue(value); }
        }

        /// <summary>The chosen item's text (or typed text when custom text is allowed).</summary>
        public string Text
        {
            get
            {
                RadComboBoxItem item = SelectedItem;
                if (item != null) return item.Text;
                return (string)ViewState["Text"] ?? "";
            }
            set
            {
                ViewState["Text"] = value;
                int index = items.FindItemIndexByText(value);
                if (index >= 0) SelectedIndex = index;
            }
        }

        /// <summary>
        /// No check boxes are rendered, so only items checked by server code or restored from view
        /// state count here, unlike Telerik, where the user ticks them in the drop-down.
        /// </summary>
        public IList<RadComboBoxItem> CheckedItems { get { return items.Where(i => i.Checked).ToList(); } }

        public RadComboBoxItem FindItemByValue(string value) { return items.FindItemByValue(value); }
        public RadComboBoxItem FindItemByText(string text) { return items.FindItemByText(text); }
        public int FindItemIndexByValue(string value) { return items.FindItemIndexByValue(value); }
        public int FindItemIndexByText(string text) { return items.FindItemIndexByText(text); }

        public void ClearSelection()
        {
            foreach (RadComboBoxItem item in items) item.Selected = false;
            ViewState["Text"] = "";
        }

        public void SortItems()
        {
            items.Sort();
        }

        protected virtual void OnSelectedIndexChanged(RadComboBoxSelectedIndexChangedEventArgs e)
        {
            if (SelectedIndexChanged != null) SelectedIndexChanged(this, e);
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            base.PerformDataBinding(data);
            if (data == null) return;
            if (!AppendDataBoundItems) items.Clear();
            foreach (object row in data)
            {
                string text = string.IsNullOrEmpty(DataTextField) ? Convert.ToString(row) : Convert.ToString(DataBinder.GetPropertyValue(row, DataTextField));
                if (!string.IsNullOrEmpty(DataTextFormatString)) text = string.Format(DataTextFormatString, text);
                string value = string.IsNullOrEmpty(DataValueField) ? text : Convert.ToString(DataBinder.GetPropertyValue(row, DataValueField));
                RadComboBoxItem item = new RadComboBoxItem(text, value) { DataItem = row };
                items.Add(item);
                if (ItemDataBound != null) ItemDataBound(this, new RadComboBoxItemEventArgs(item));
            }
        }

        public virtual bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null) return false;
            oldText = Text;
            oldValue = SelectedValue;
            int index = items.FindItemIndexByValue(posted);
            if (index >= 0)
            {
                SelectedIndex = index;
            }
            else if (AllowCustomText)
            {
                ClearSelection();
                ViewState["Text"] = posted;
            }
            return oldValue != SelectedValue || oldText != Text;
        }

        public virtual void RaisePostDataChangedEvent()
        {
            OnSelectedIndexChanged(new RadComboBoxSelectedIndexChangedEventArgs(Text, oldText, SelectedValue, oldValue));
            if (TextChanged != null) TextChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Nothing in the rendered control calls this, so ItemsRequested fires only when server
        /// code calls it; Telerik raises it from the browser's load-on-demand request.
        /// </summary>
        internal void RaiseItemsRequested(string text)
        {
            if (ItemsRequested != null) ItemsRequested(this, new RadComboBoxItemsRequestedEventArgs(text, items.Count));
        }

        protected override object SaveViewState()
        {
            object[] saved = new object[items.Count];
            for (int i = 0; i < items.Count; i++)
            {
                RadComboBoxItem item = items[i];
                string[] keys = item.AttributeKeys;
                saved[i] = new object[] { item.Text, item.Value, item.Selected, item.Enabled, item.Checked, item.ToolTip, keys, keys.Select(k => item.Attributes[k]).ToArray() };
            }
            return new Pair(base.SaveViewState(), saved);
        }

        protected override void LoadViewState(object savedState)
        {
            Pair pair = savedState as Pair;
            if (pair == null)
            {
                base.LoadViewState(savedState);
                return;
            }
            base.LoadViewState(pair.First);
            object[] saved = (object[])pair.Second;
            if (saved == null) return;
            items.Clear();
            foreach (object[] s in saved)
            {
                RadComboBoxItem item = new RadComboBoxItem((string)s[0], (string)s[1]) { Selected = (bool)s[2], Enabled = (bool)s[3], Checked = (bool)s[4], ToolTip = (string)s[5] };
                string[] keys = (string[])s[6];
                string[] values = (string[])s[7];
                for (int k = 0; k < keys.Length; k++) item.Attributes[keys[k]] = values[k];
                items.Add(item);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null) Page.RegisterRequiresPostBack(this);
        }

        /// <summary>
        /// Renders a plain HTML select, so the browser posts only an item's value: AllowCustomText,
        /// CheckBoxes, Filter, MarkFirstMatch and EnableLoadOnDemand change nothing in the output,
        /// unlike Telerik's combo box with its text input and drop-down.
        /// </summary>
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Select; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (AutoPostBack && Page != null)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Page.ClientScript.GetPostBackEventReference(this, "") + ";");
            }
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // EmptyMessage becomes an extra option with an empty value, where Telerik shows it as
            // placeholder text in the input.
            if (!string.IsNullOrEmpty(EmptyMessage) && SelectedIndex < 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, "");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(EmptyMessage);
                writer.RenderEndTag();
            }
            foreach (RadComboBoxItem item in items)
            {
                if (!item.Visible) continue;
                writer.AddAttribute(HtmlTextWriterAttribute.Value, item.Value ?? "");
                if (item.Selected) writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                if (!item.Enabled) writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
                if (!string.IsNullOrEmpty(item.ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, item.ToolTip);
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(item.Text ?? "");
                writer.RenderEndTag();
            }
        }
    

        public bool ShowToggleImage { get; set; } = true;
        public bool ShowDropDownOnTextboxClick { get; set; } = true;
        public string LoadingMessage { get; set; }

        public RadComboBoxItem FindItemByValue(string value, bool ignoreCase)
        {
            return items.FirstOrDefault(i => string.Equals(i.Value, value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
        }

        public RadComboBoxItem FindItemByText(string text, bool ignoreCase)
        {
            return items.FindItemByText(text, ignoreCase);
        }
    }
}
