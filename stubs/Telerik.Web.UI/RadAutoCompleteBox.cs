// Stand-in for Telerik.Web.UI.RadAutoCompleteBox (Telerik UI for ASP.NET AJAX): an autocomplete box built on ASP.NET's DataBoundControl: a text input suggesting the bound items (an HTML datalist); the chosen entries travel as 'text|value' pairs separated by ';' in the posted value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadAutoCompleteBox : DataBoundControl, IPostBackDataHandler
    {
        private readonly AutoCompleteBoxEntryCollection entries = new AutoCompleteBoxEntryCollection();
        private readonly AutoCompleteTextSettings textSettings = new AutoCompleteTextSettings();
        private readonly List<AutoCompleteBoxEntry> suggestions = new List<AutoCompleteBoxEntry>();

        public AutoCompleteBoxEntryCollection Entries { get { return entries; } }
        public AutoCompleteTextSettings TextSettings { get { return textSettings; } }
        public RadAutoCompleteInputType InputType { get; set; }
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        public string EmptyMessage { get; set; }
        public string Skin { get; set; }
        public string Delimiter { get; set; } = ";";
        public bool AllowCustomEntry { get; set; }
        public string OnClientEntryAdded { get; set; }
        public string OnClientEntryRemoved { get; set; }
        public string OnClientRequesting { get; set; }
        public event EventHandler EntryAdded;
        public event EventHandler TextChanged;

        public string Text { get { return string.Join(Delimiter, entries.Select(e => e.Text)); } }

        protected override void PerformDataBinding(IEnumerable data)
        {
            base.PerformDataBinding(data);
            suggestions.Clear();
            if (data == null) return;
            foreach (object row in data)
            {
                string text = string.IsNullOrEmpty(DataTextField) ? Convert.ToString(row) : Convert.ToString(DataBinder.GetPropertyValue(row, DataTextField));
                string value = string.IsNullOrEmpty(DataValueField) ? text : Convert.ToString(DataBinder.GetPropertyValue(row, DataValueField));
                suggestions.Add(new AutoCompleteBoxEntry(text, value));
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[UniqueID];
            if (posted == null) return false;
            string before = string.Join(";", entries.Select(e => e.Text + "|" + e.Value));
            entries.Clear();
            foreach (string pair in posted.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('|');
                string text = parts[0].Trim();
                // Text that matches no suggestion still becomes an entry, with the text as its
                // value, whatever AllowCustomEntry says; Telerik accepts such entries only when
                // AllowCustomEntry is true.
                string value = parts.Length > 1 ? parts[1] : (suggestions.FirstOrDefault(s => s.Text == text) ?? new AutoCompleteBoxEntry(text, text)).Value;
                entries.Add(text, value);
                if (textSettings.SelectionMode == RadAutoCompleteSelectionMode.Single && InputType == RadAutoCompleteInputType.Text) break;
            }
            return before != string.Join(";", entries.Select(e => e.Text + "|" + e.Value));
        }

        public void RaisePostDataChangedEvent()
        {
            if (EntryAdded != null) EntryAdded(this, EventArgs.Empty);
            if (TextChanged != null) TextChanged(this, EventArgs.Empty);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null) Page.RegisterRequiresPostBack(this);
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Span; } }

        /// <summary>
        /// Renders a plain text input with an HTML datalist of the bound items, where Telerik
        /// renders its own entry tokens and drop-down.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, string.Join(";", entries.Select(e => e.Text + "|" + e.Value)));
            writer.AddAttribute("list", ClientID + "_list");
            if (!string.IsNullOrEmpty(EmptyMessage)) writer.AddAttribute("placeholder", EmptyMessage);
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_list");
            writer.RenderBeginTag("datalist");
            foreach (AutoCompleteBoxEntry suggestion in suggestions)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, suggestion.Text + "|" + suggestion.Value);
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(suggestion.Text ?? "");
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }
}
