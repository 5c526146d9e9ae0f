// Stand-in for Microsoft.SharePoint.Taxonomy.TaxonomyWebTaggingControl: the managed metadata picker. Its value
// (Text) is "Label|TermGuid" entries separated by ';', kept in a hidden field that posts back; the term sets and
// term stores it picks from are lists of ids.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomyWebTaggingControl : WebControl, INamingContainer
    {
        private readonly List<Guid> termSetId = new List<Guid>();
        private readonly List<Guid> sspId = new List<Guid>();
        private HiddenField valueField;
        private HtmlGenericControl editor;

        public List<Guid> TermSetId { get { return termSetId; } }
        public List<Guid> SspId { get { return sspId; } }
        public bool AllowFillIn { get; set; }
        public bool IsMulti { get; set; }
        public bool IsSpanTermSets { get; set; }
        public bool IsSpanTermStores { get; set; }
        public bool IsDisplayPickerButton { get; set; }

        /// <summary>The id of the element the picker's editor is drawn in.</summary>
        public string ContainerId
        {
            get { EnsureChildControls(); return editor.ClientID; }
        }

        public string Text
        {
            get { EnsureChildControls(); return valueField.Value; }
            set { EnsureChildControls(); valueField.Value = value ?? ""; }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            valueField = new HiddenField { ID = "hiddenValue" };
            editor = new HtmlGenericControl("div") { ID = "editableRegion" };
            Controls.Add(valueField);
            Controls.Add(editor);
        }

        /// <summary>
        /// True when every entry of Text is "Label|Guid", there is at most one entry unless IsMulti, and
        /// each entry names an existing term id unless AllowFillIn lets new terms be typed.
        /// </summary>
        public bool Validate(out string reason)
        {
            reason = "";
            string[] entries = Text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (entries.Length > 1 && !IsMulti)
            {
                reason = "Only one term may be selected.";
                return false;
            }
            foreach (string entry in entries)
            {
                string[] parts = entry.Split('|');
                Guid id;
                if (parts.Length != 2 || parts[0].Trim().Length == 0 || !Guid.TryParse(parts[1], out id))
                {
                    reason = "'" + entry + "' is not a term.";
                    return false;
                }
                if (id == Guid.Empty && !AllowFillIn)
                {
                    reason = "'" + parts[0] + "' is not an existing term.";
                    return false;
                }
            }
            return true;
        }

        /// <summary>The client script that sets the editor up once the page has loaded.</summary>
        private string getOnloadJavascript()
        {
            EnsureChildControls();
            string id = editor.ClientID;
            return "\nif (typeof(Microsoft) != 'undefined' && Microsoft.SharePoint && Microsoft.SharePoint.Taxonomy) {\n"
                + "function " + id + "_load() { Microsoft.SharePoint.Taxonomy.ScriptForWebTaggingUI.onLoad('" + id + "'); }\n"
                + "_spBodyOnLoadFunctionNames.push('" + id + "_load');\n}";
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.RegisterStartupScript(GetType(), ClientID, getOnloadJavascript(), true);
        }
    }
}
