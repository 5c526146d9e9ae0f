/*
 * Wraps a SharePoint TaxonomyWebTaggingControl so a page can set its term set, term store,
 * multi-select and fill-in options, and can read or write the selection as label|guid text, field
 * values or term GUIDs. The term set and store IDs and the multi-select and fill-in flags are also
 * kept in ViewState. Page_Load copies them back into the inner control unless LoadAllTermSets is
 * on, in which case the control spans all term sets and stores instead. Page_PreRender registers a
 * startup script that re-runs the picker's client setup after partial postbacks; the script is
 * built from the control's own onload script.
 */
namespace xcAdmin.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Linq;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;

    using Microsoft.SharePoint.Taxonomy;
    using Microsoft.SharePoint.WebControls; 
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;

    using Belvovan.SPObjects;
using Belvovan.SPAccessCore;

    public class xcTaxonomyPicker : System.Web.UI.UserControl
    {
        protected ScriptLink ScriptLink2;
        protected TaxonomyWebTaggingControl TaxonomyControl;

        /// <summary>
        /// Term store IDs kept in ViewState so Page_Load can restore them into the control's SspId
        /// list; the getter stores a new empty list on first read, so it never returns null.
        /// </summary>
        List<Guid> TermStoreIds
        {
            get
            {
                if (ViewState["TermStoreIds"] == null)
                {
                    ViewState["TermStoreIds"] = new List<Guid>();
                }
                return (List<Guid>)ViewState["TermStoreIds"];
            }
            set
            {
                ViewState["TermStoreIds"] = value;
            }
        }

        List<Guid> TermSetIds
        {
            get
            {
                if (ViewState["TermSetIds"] == null)
                {
                    ViewState["TermSetIds"] = new List<Guid>();
                }
                return (List<Guid>)ViewState["TermSetIds"];
            }
            set
            {
                ViewState["TermSetIds"] = value;
            }
        }

        /// <summary>
        /// When true, Page_Load lets the control span all term sets and stores and skips restoring
        /// the saved IDs and options.
        /// </summary>
        public bool LoadAllTermSets { get; set; }

        /// <summary>
        /// Set this property to True to fetch all Term Stores to which the Term Set defined by TermSetId property belongs and remember them as the term stores of the TaxonomyControl.
        /// </summary>
        public bool AutoPopulateTermStores { get; set; }

        public Guid TermSetId
        {
            get
            {
                if (TaxonomyControl.TermSetId.Count > 0)
                    return TaxonomyControl.TermSetId[0];
                else
                    return Guid.Empty;
            }
            // Replaces the single term set ID in both the control and ViewState.
            // AutoPopulateTermStores is read only here, so it must already be true when this
            // setter runs.
            set
            {
                TermSetIds.Clear();
                TaxonomyControl.TermSetId.Clear();
                TaxonomyControl.TermSetId.Add(value);
                TermSetIds.Add(value);
                if (AutoPopulateTermStores)
                {
                    TermStoreIds.Clear();
                    // Under elevated privileges, scans every term store of the configuration root
                    // site and keeps each one containing the term set. For example, with matches
                    // in stores A and B, TermStoreIds becomes [A, B] while the control's SspId
                    // holds only B, because each TermStoreId assignment replaces it.
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        SPSite spSite = Belvovan.SPAccessCore.SPAccessC.GetCPConfigurationRootSite().Site;
                        TaxonomySession ts = new TaxonomySession(spSite);
                        foreach (TermStore ts1 in ts.TermStores)
                        {
                            if (ts1.GetTermSet(value) != null)
                            {
                                TermStoreId = ts1.Id;
                                TermStoreIds.Add(TermStoreId);
                            }
                        }
                    });
                }
            }
        }

        public Guid TermStoreId
        {
            get
            {
                if (TaxonomyControl.SspId.Count > 0)
                    return TaxonomyControl.SspId[0];
                else
                    return Guid.Empty;
            }
            // Replaces the control's SspId list with just this ID; the ViewState list TermStoreIds
            // is not changed here.
            set
            {
                TaxonomyControl.SspId.Clear();
                TaxonomyControl.SspId.Add(value);
            }
        }
        public bool IsMulti
        {
            get
            {
                return TaxonomyControl.IsMulti;
            }
            set
            {
                // Also saved through IsMultiple to ViewState so Page_Load can reapply it on later
                // requests.
                TaxonomyControl.IsMulti = value;
                IsMultiple = value;
            }
        }
        public bool Enabled
        {
            get
            {
                return TaxonomyControl.Enabled;
            }
            set
            {
                TaxonomyControl.Enabled = value;
            }
        }

        bool IsMultiple
        {
            get
            {
                if (ViewState["IsMultiple"] == null)
                {
                    ViewState["IsMultiple"] = false;
                }
                return (bool)ViewState["IsMultiple"];
            }
            set
            {
                ViewState["IsMultiple"] = value;
            }
        }

        public bool AllowFillIn
        {
            get
            {
                return TaxonomyControl.AllowFillIn;
            }
            set
            {
                // Mirrored into the ViewState-backed allowFillIn, which Page_Load reapplies.
                TaxonomyControl.AllowFillIn = value;
                this.allowFillIn = value;
            }
        }

        bool allowFillIn
        {
            get
            {
                if (ViewState["AllowFillIn"] == null)
                {
                    ViewState["AllowFillIn"] = false;
                }
                return (bool)ViewState["AllowFillIn"];
            }
            set
            {
                ViewState["AllowFillIn"] = value;
            }
        }

        public TaxonomyWebTaggingControl TaxonomyPicker
        {
            get { return TaxonomyControl; }
        }

        public string Text
        {
            get
            {
                return TaxonomyPicker.Text;
            }
            set
            {
                TaxonomyPicker.Text = value;
            }
        }

        /// <summary>
        /// Parses Text as label|guid pairs into a new collection on each read; assigning null
        /// leaves Text unchanged.
        /// </summary>
        public TaxonomyFieldValueCollection SelectedFields
        {
            get
            {
                TaxonomyFieldValueCollection taxonomyFieldValueCol = new TaxonomyFieldValueCollection(String.Empty);
                taxonomyFieldValueCol.PopulateFromLabelGuidPairs(Text);
                return taxonomyFieldValueCol;
            }
            set
            {
                if (value != null)
                    Text = TaxonomyFieldControl.GetMultipleValueText(value);
            }
        }

        public List<Guid> SelectedGuids
        {
            get
            {
                // Each selected value's TermGuid string is parsed into a Guid, keeping selection
                // order.
                List<Guid> guidCol = new List<Guid>();
                TaxonomyFieldValueCollection fieldValCol = SelectedFields;
                foreach (TaxonomyFieldValue fieldVal in fieldValCol)
                {
                    guidCol.Add(new Guid(fieldVal.TermGuid));
                }
                return guidCol;
            }
            set
            {
                // Rebuilds Text as 'label|guid' entries joined by ';', looking terms up in the
                // current site's taxonomy session. Guid.Empty and IDs with no term are skipped, so
                // [g1, Guid.Empty, unknown] gives 'Label1|g1', and an empty list gives empty Text.
                if (value != null)
                {
                    TaxonomyFieldValueCollection taxonomyFieldValueCol = new TaxonomyFieldValueCollection(String.Empty);
                    TaxonomySession ts = new TaxonomySession(SPContext.Current.Site);
                    List<string> itemList = new List<string>();
                    foreach (Guid g in value)
                    {
                        if (g != Guid.Empty)
                        {
                            Term t = ts.GetTerm(g);
                            if (t != null)
                            {
                                itemList.Add(string.Format("{0}|{1}", 
                                    Belvovan.Core.Logic.CommonProcessing.VersionCompatible.GetTermLabel(t), g));
                            }
                        }
                    }
                    Text = string.Join(";", itemList.ToArray());
                }
            }
        }

        /// <summary>
        /// Delegates to the inner control's validation and passes its reason back.
        /// </summary>
        public bool Validate(out string reason)
        {
            return TaxonomyControl.Validate(out reason);
        }

        /// <summary>
        /// Runs on every request. The ID lists are restored only when the control's own lists are
        /// empty, so IDs already set during this request are kept.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (LoadAllTermSets)
            {
                TaxonomyControl.IsSpanTermSets = true;
                TaxonomyControl.IsSpanTermStores = true;
            }
            else
            {
                TaxonomyControl.IsSpanTermSets = false;
                TaxonomyControl.IsSpanTermStores = false;
                TaxonomyControl.IsDisplayPickerButton = true;
                if (TaxonomyControl.TermSetId.Count == 0)
                    TaxonomyControl.TermSetId.AddRange(TermSetIds);
                if (TaxonomyControl.SspId.Count == 0)
                    TaxonomyControl.SspId.AddRange(TermStoreIds);

                TaxonomyControl.AllowFillIn = allowFillIn;
                TaxonomyControl.IsMulti = IsMultiple;
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // The key is unique per container. During an async postback the script goes through
            // ScriptManager so it reaches the partial response; on a full load it goes through
            // ClientScript.
            string key = "TaxonomyScript_" + TaxonomyControl.ContainerId;
            if (ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)
            {
                
                ScriptManager.RegisterStartupScript(this, this.GetType(), key, GetReloadJavaScript(TaxonomyControl), true);
            }
            else
            {
               
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), key, GetReloadJavaScript(TaxonomyControl), true);
            }
        }

       

        private string GetReloadJavaScript(TaxonomyWebTaggingControl taxonomyControl)
        {
            string task = String.Empty;
            String controlID = SPEncode.ScriptEncode(taxonomyControl.Controls[1].ClientID);
            // Gets the control's generated onload script by reflection on a non-public instance
            // method, then finds the declaration of the load function named after the encoded
            // ClientID of the control's second child.
            System.Reflection.MethodInfo loadMethod = typeof(TaxonomyWebTaggingControl).GetMethod("getOnloadJavascript", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            String java = (String)loadMethod.Invoke(taxonomyControl, null);
            int index = java.IndexOf(string.Format("function {0}_load()", controlID));
            // When that declaration is absent the method returns an empty string, so an empty
            // startup script is registered.
            if (index > -1)
            {
                StringBuilder builder = new StringBuilder();
                // Builds a handler attached to PageRequestManager's endRequest. It inlines the
                // script text from its second character up to the load function declaration, calls
                // ScriptForWebTaggingUI.onLoad for this control, and ends with two closing braces.
                builder.Append("var myPrm = Sys.WebForms.PageRequestManager.getInstance();\n");
                builder.Append("myPrm.add_endRequest(EndRequest_");
                builder.Append(controlID);
                builder.Append(");\n");
                builder.Append("function EndRequest_");
                builder.Append(controlID);
                builder.Append("(sender, args)\n");
                builder.Append("{\n");
                builder.Append(java.Substring(1, index - 1));
                builder.Append("Microsoft.SharePoint.Taxonomy.ScriptForWebTaggingUI.onLoad('");
                builder.Append(controlID);
                builder.Append("');");
                builder.Append("}}");
                task = builder.ToString();
            }

            return task;
        }
    }
}
