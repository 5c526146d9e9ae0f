// Stand-in for Telerik.Web.UI.RadListBox (Telerik UI for ASP.NET AJAX): a list box built on ASP.NET's DataBoundControl: it binds items from DataTextField/DataValueField, renders an HTML select (multiple when SelectionMode is Multiple), reads the posted selection back and raises SelectedIndexChanged.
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
    public class RadListBox : DataBoundControl, IPostBackDataHandler
    {
        private readonly RadListBoxItemCollection items;

        public RadListBox()
        {
            items = new RadListBoxItemCollection(this);
        }

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public RadListBoxItemCollection Items { get { return items; } }

        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        public string DataKeyField { get; set; }
        public string DataSortField { get; set; }
        public bool AppendDataBoundItems { get; set; }
        public bool AutoPostBack { get; set; }
        public bool CheckBoxes { get; set; }
        public bool AllowTransfer { get; set; }
        public bool AllowReorder { get; set; }
        public string TransferToID { get; set; }
        public string Skin { get; set; }
        public RenderMode RenderMode { get; set; }
        public RadListBoxSort Sort { get; set; }
        public ListBoxSelectionMode SelectionMode { get; set; }
        public string OnClientSelectedIndexChanged { get; set; }
        public string OnClientTransferring { get; set; }

        public event EventHandler SelectedIndexChanged;
        public event RadListBoxEventHandler ItemDataBound;
        public event RadListBoxEventHandler Transferred;

        public IList<RadListBoxItem> SelectedItems { get { return items.Where(i => i.Selected).ToList(); } }
        public IList<RadListBoxItem> CheckedItems { get { return items.Where(i => i.Checked).ToList(); } }

        public int SelectedIndex
        {
            get { for (int i = 0; i < items.Count; i++) if (items[i].Selected) return i; return -1; }
            set { for (int i = 0; i < items.Count; i++) items[i].Selected = i == value; }
        }

        public RadListBoxItem SelectedItem { get { int i = SelectedIndex; return i < 0 ? null : items[i]; } }

        public string SelectedValue
        {
            get { RadListBoxItem item = SelectedItem; return item == null ? "" : item.Value; }
            set { RadListBoxItem item = items.FindItemByValue(value); SelectedIndex = item == null ? -1 : items.IndexOf(item); }
        }

        public RadListBoxItem FindItemByValue(string value) { return items.FindItemByValue(value); }
        public RadListBoxItem FindItemByText(string text) { return items.FindItemByText(text); }

        public void ClearSelection()
        {
            foreach (RadListBoxItem item in items) item.Selected = false;
        }

        public void SortItems()
        {
            items.Sort();
        }

        public void Transfer(RadListBoxItem item, RadListBox source, RadListBox destination)
        {
            source.Items.Remove(item);
            destination.Items.Add(item);
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            base.PerformDataBinding(data);
            if (data == null) return;
            if (!AppendDataBoundItems) items.Clear();
            foreach (object row in data)
            {
                string text = string.IsNullOrEmpty(DataTextField) ? Convert.ToString(row) : Convert.ToString(DataBinder.GetPropertyValue(row, DataTextField));
                string valueField = string.IsNullOrEmpty(DataValueField) ? DataKeyField : DataValueField;
                string value = string.IsNullOrEmpty(valueField) ? text : Convert.ToString(DataBinder.GetPropertyValue(row, valueField));
                RadListBoxItem item = new RadListBoxItem(text, value) { DataItem = row };
                items.Add(item);
                if (ItemDataBound != null) ItemDataBound(this, new RadListBoxEventArgs(new List<RadListBoxItem> { item }));
            }
            if (Sort != RadListBoxSort.None) items.Sort();
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string[] posted = postCollection.GetValues(UniqueID) ?? new string[0];
            string before = string.Join(",", SelectedItems.Select(i => i.Value));
            foreach (RadListBoxItem item in items)
            {
                item.Selected = posted.Contains(item.Value ?? "");
                // With CheckBoxes on, each item's Checked state here always copies its posted
                // selection. Telerik keeps an item's Checked and Selected states apart.
                if (CheckBoxes) item.Checked = item.Selected;
            }
            return before != string.Join(",", SelectedItems.Select(i => i.Value));
        }

        public void RaisePostDataChangedEvent()
        {
            if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty);
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), items.Select(i => (object)new object[] { i.Text, i.Value, i.Selected, i.Enabled, i.Checked }).ToArray());
        }

        protected override void LoadViewState(object savedState)
        {
            Pair pair = savedState as Pair;
            if (pair == null) { base.LoadViewState(savedState); return; }
            base.LoadViewState(pair.First);
            if (pair.Second == null) return;
            items.Clear();
            foreach (object[] s in (object[])pair.Second)
            {
                items.Add(new RadListBoxItem((string)s[0], (string)s[1]) { Selected = (bool)s[2], Enabled = (bool)s[3], Checked = (bool)s[4] });
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null) Page.RegisterRequiresPostBack(this);
        }

        /// <summary>
        /// Renders a native select element, whereas Telerik's list box builds its own div and list
        /// markup driven by client script. AllowTransfer, AllowReorder, TransferToID and the client
        /// event names have no effect here.
        /// </summary>
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Select; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Size, Math.Max(2, Math.Min(10, items.Count)).ToString());
            // CheckBoxes only turns the select into a multiple-selection list here, whereas
            // Telerik draws a check box beside each item.
            if (SelectionMode == ListBoxSelectionMode.Multiple || CheckBoxes) writer.AddAttribute(HtmlTextWriterAttribute.Multiple, "multiple");
            if (AutoPostBack && Page != null) writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Page.ClientScript.GetPostBackEventReference(this, "") + ";");
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (RadListBoxItem item in items)
            {
                if (!item.Visible) continue;
                writer.AddAttribute(HtmlTextWriterAttribute.Value, item.Value ?? "");
                if (item.Selected || item.Checked) writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                if (!item.Enabled) writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(item.Text ?? "");
                writer.RenderEndTag();
            }
        }
    

        public void Transfer(IList<RadListBoxItem> itemsToTransfer, RadListBox source, RadListBox destination)
        {
            foreach (RadListBoxItem item in itemsToTransfer.ToList()) Transfer(item, source, destination);
            if (Transferred != null) Transferred(this, new RadListBoxEventArgs(itemsToTransfer));
        }
    }
}
