/*
 * Implements a taxonomy picker view: a presenter controller created at init, a tree shown in a
 * modal window, and two autocomplete boxes for choosing and holding terms. Term set, term and
 * store ids and the multi-select flag live in view state. Assigning a different TermSetId or
 * TermId raises TermSetChanged, and UpdateView, called from the set-term button or Reset, then
 * raises LoadTree, rebinds the tree and boxes, disables the term set's own node and clears the
 * flag. TermSelected merges the tree's node elements into a persisted map of child value to name,
 * while Text and SelectedGuids read the terms box entries. Page-level properties and messages are
 * passed through to the hosting xcPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.Lib;
using cpPresenter.Presenter;
using galsaRio.Logic;
using System.Drawing;
using System.ComponentModel;
using Belvovan.CommonCore;
using cpPresenter.IView;
using Telerik.Web.UI;
using System.Web.UI.HtmlControls;



namespace xcAdmin.UserControls
{       
    public partial class xcCPTaxonomyPicker : System.Web.UI.UserControl, ITaxonomyPickerView, xcIView
    {
        /// <summary>
        /// Raised by UpdateView with a null sender just before the tree is rebound, so subscribers
        /// can load tree data first.
        /// </summary>
        public event EventHandler LoadTree;
        private xcTaxonomyPickerCtrl ctrl;
        /// <summary>
        /// These backing fields are copied into view state at PreRender, but only when they were
        /// set during the current request.
        /// </summary>
        private Dictionary<string,string> _termsSetSelected;
        private string _mainParentGuid;
        private string _selectedTerms;
        private List<Guid> _selectedGuids; 

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Built in OnInit with this view and its UniqueID, so it exists before any Load
            // handler runs.
            ctrl = new xcTaxonomyPickerCtrl(this, this.UniqueID);
            ctrlTaxonomyTree.TreeControl.Skin = "Metro";
            ctrlTaxonomyTree.TreeControl.CssClass = "RadTreeViewRule2";
            ctrlTaxonomyTree.TreePanel.BorderColor = ColorTranslator.FromHtml("#cdcdcd");
            ctrlTaxonomyTree.TreePanel.BorderWidth = Unit.Pixel(1);
            ctrlTaxonomyTree.TreePanel.BorderStyle = BorderStyle.Solid;
        }
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // StateBag.Add replaces an existing entry, so a value set during this request
            // overwrites the one restored from the previous request.
            if (_termsSetSelected != null) ViewState.Add("termsSetSelected", _termsSetSelected);
            if (_mainParentGuid != null) ViewState.Add("mainParentGuid", _mainParentGuid);
            if (_selectedTerms != null) ViewState.Add("selectedTerms", _selectedTerms);
            if (_selectedGuids != null) ViewState.Add("selectedGuids", _selectedGuids); 
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // Both autocomplete boxes are rebound on every load, postbacks included.
            RadAutoCompleteBoxSelect.DataBind();
            RadAutoCompleteBoxTerms.DataBind();
            ctrlTaxonomyTree.TreeControl.RemoveNodeClickEvent();
            // The popup is modal and centered; Left is 50 pixels and Top is 50.
            modalPopup.Modal = true;
            modalPopup.CenterIfModal = true;
            modalPopup.Left = Unit.Pixel(50);
            modalPopup.Top = 50;
        }
        /// <summary>
        /// Rebuilds the selected-term map from view state plus the tree's node elements. An empty
        /// main parent adopts the first element. Meeting the stored main parent stops the loop
        /// before its children are added. A different element whose value is not already a key
        /// discards the map and becomes the new main parent. Each child not yet present is added as
        /// value to name. Example: stored main "A" with {x:X}, and elements [B with child y] where
        /// B is not a key: the map is reset, main becomes B, and y is added.
        /// </summary>
        public Dictionary<string, string> TermSelected
        {
            get
            {
                if (ViewState["mainParentGuid"] != null)
                {
                    _mainParentGuid = (string)ViewState["mainParentGuid"]; 
                }
                else
                {
                    _mainParentGuid = string.Empty;
                }

                if (ViewState["termsSetSelected"] != null)
                {
                    _termsSetSelected = (Dictionary<string, string>)ViewState["termsSetSelected"];
                }
                else
                {
                    _termsSetSelected = new Dictionary<string, string>();
                }
                if (ctrlTaxonomyTree.NodeElements != null)
                {

                    foreach (xcNodeElement Element in ctrlTaxonomyTree.NodeElements)
                    {
                        if (string.IsNullOrEmpty(_mainParentGuid))
                        {
                            _mainParentGuid = Element.Value.ToString();
                        }
                        else
                        {
                            if (_mainParentGuid.Equals(Element.Value.ToString()))
                            {
                                break;
                            }
                            else
                            {
                                if (_termsSetSelected.ContainsKey(Element.Value.ToString()) == false)
                                {
                                    _termsSetSelected = new Dictionary<string, string>();
                                    _mainParentGuid = Element.Value.ToString();
                                }
                            }
                        }
                        foreach (xcNode Child in Element)
                        {
                            if (_termsSetSelected.ContainsKey(Child.Value.ToString()) == false)
                            {
                                _termsSetSelected.Add(Child.Value.ToString(), Child.Name);
                            }
                        }

                    }
                }
                // Written back so the next read, on this request or a later one, starts from the
                // merged result.
                ViewState["termsSetSelected"] = _termsSetSelected;
                ViewState["mainParentGuid"] = _mainParentGuid;
                return _termsSetSelected;
            }
        }

        protected void SetTermButton_Click(object sender, EventArgs e)
        {
            UpdateView();
   
            // The function removes itself after its first run, so the popup opens once and later
            // partial-page loads do not reopen it.
            string script = "function f(){showModalPop(); Sys.Application.remove_load(f);}"+
                            "Sys.Application.add_load(f);";            
            // A partial postback needs the ScriptManager registration to deliver the script; a
            // full postback uses the page's ClientScript.
            if (ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "key", script, true);
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "key", script, true);
            }
        }

        public void UpdateView()
        {
                // Nothing is rebound unless a TermSetId or TermId change was recorded since the
                // last refresh.
                if (TermSetChanged)
                {
                    if (LoadTree != null)
                    {
                        LoadTree(null, EventArgs.Empty);
                    }
                    ctrlTaxonomyTree.BindDataTree();

                    RadAutoCompleteBoxSelect.DataBind();
                    RadAutoCompleteBoxTerms.DataBind();
                    // The node whose value equals TermSetId as a string is disabled and shown in
                    // black, so the term set itself cannot be chosen.
                    foreach (var node in ctrlTaxonomyTree.TreeControl.GetAllNodes().Where(item => item.Value.Equals(TermSetId.ToString())))
                    {
                        WebControl target = node;
                        target.Enabled = false;
                        target.ForeColor = Color.Black;    
                    }
                    // Cleared so later calls skip the rebind until another id change.
                    TermSetChanged = false;
                }
        }
        /// <summary>
        /// The setter flags a change on the first assignment, even Guid.Empty, and afterwards only
        /// when the value differs from the stored one.
        /// </summary>
        public Guid TermSetId
        {
            get
            {
                if (ViewState["TermSetId"] != null)
                {
                    return (Guid)ViewState["TermSetId"];
                }
                return Guid.Empty;
            }
            set
            {
                if (ViewState["TermSetId"] != null)
                {
                    if (!((Guid)ViewState["TermSetId"]).Equals(value))
                    {
                        TermSetChanged = true;
                        ViewState["TermSetId"] = value;
                    }
                }
                else
                {
                    TermSetChanged = true;
                    ViewState["TermSetId"] = value;
                }
            }
        }
        /// <summary>
        /// An unset value counts as Guid.Empty, so first assigning Guid.Empty raises no change. A
        /// different value also sets TermSetChanged, so it triggers the same refresh as a new term
        /// set.
        /// </summary>
        public Guid TermId
        {
            get
            {
                if (ViewState["TermId"] != null)
                {
                    return (Guid)ViewState["TermId"];
                }
                return Guid.Empty;
            }
            set
            {
                if (ViewState["TermId"] == null)
                {
                    ViewState["TermId"] = Guid.Empty;
                }
                if (!((Guid)ViewState["TermId"]).Equals(value))
                {
                    TermSetChanged = true;
                    ViewState["TermId"] = value;
                }
            }
        }
        public Guid TermStoreId
        {
            get
            {
                if (ViewState["TermStoreId"] != null)
                {
                    return (Guid)ViewState["TermStoreId"];
                }
                return Guid.Empty;
            }
            set
            {
                ViewState["TermStoreId"] = value;
            }
        }
        /// <summary>
        /// False until set, because a missing view state entry reads as false.
        /// </summary>
        public bool AllowFillIn
        {
            get
            {
                return ViewState["AllowFillIn"] != null && (bool) ViewState["AllowFillIn"];
            }
            set
            {
                ViewState["AllowFillIn"] = value;
            }
        }
        /// <summary>
        /// True gives both boxes token input with multiple selection; false gives plain text with
        /// single selection. The getter reads only the saved flag, not the boxes' settings.
        /// </summary>
        public bool IsMulti
        {
            get
            {
                return ViewState["isMultiValue"] != null && (bool) ViewState["isMultiValue"];
            }
            set
            {
                if (value)
                {
                    RadAutoCompleteBoxSelect.InputType = RadAutoCompleteInputType.Token;
                    RadAutoCompleteBoxTerms.InputType = RadAutoCompleteInputType.Token;
                    RadAutoCompleteBoxTerms.TextSettings.SelectionMode = RadAutoCompleteSelectionMode.Multiple;
                    RadAutoCompleteBoxSelect.TextSettings.SelectionMode = RadAutoCompleteSelectionMode.Multiple;

                   

                }
                else
                {
                    RadAutoCompleteBoxSelect.InputType = RadAutoCompleteInputType.Text;
                    RadAutoCompleteBoxTerms.InputType = RadAutoCompleteInputType.Text;
                    RadAutoCompleteBoxSelect.TextSettings.SelectionMode = RadAutoCompleteSelectionMode.Single;
                    RadAutoCompleteBoxTerms.TextSettings.SelectionMode = RadAutoCompleteSelectionMode.Single;

                    
                }

                ViewState["isMultiValue"] = value;
            }
        }
        /// <summary>
        /// The getter always rebuilds the value from the terms box entries as "text|value" pairs
        /// joined by ";", so two entries (Alpha, g1) and (Beta, g2) give "Alpha|g1;Beta|g2" and no
        /// entries give an empty string. A value assigned through the setter is replaced on the
        /// next read.
        /// </summary>
        public string Text
        {
            get
            {
                _selectedTerms = string.Empty;
                List<string> terms = new List<string>();
                
                foreach (AutoCompleteBoxEntry term in RadAutoCompleteBoxTerms.Entries)
                {
                    terms.Add(string.Format("{0}|{1}", term.Text, term.Value));
                }
                ViewState["selectedTerms"] = terms.Count == 0 ? string.Empty : string.Join(";", terms.ToArray());
                return ViewState["selectedTerms"].ToString();
            }
            set
            {
                _selectedTerms = value;
                ViewState["selectedTerms"] =  _selectedTerms;
            }
        }
        private string GetTextTermObject()
        {
            return Text;
        }
        /// <summary>
        /// Each entry value is parsed with the Guid constructor, which throws FormatException for a
        /// value that is not a GUID. As with Text, the list is rebuilt on every read.
        /// </summary>
        public List<Guid> SelectedGuids
        {
            get
            {
                _selectedGuids = new List<Guid>();
                
                foreach (AutoCompleteBoxEntry term in RadAutoCompleteBoxTerms.Entries)
                {
                    _selectedGuids.Add(new Guid(term.Value));
                }
                ViewState["selectedGuids"] = _selectedGuids;
                return _selectedGuids;
            }
            set
            {
                _selectedGuids = value;
                ViewState["selectedGuids"] = value; 
            }
        }
        public cpPresenter.IView.ITaxonomyTreeView TreeView
        {
            get { return this.ctrlTaxonomyTree; }
        }

        /// <summary>
        /// The hosting page must be an xcPage; any other page type makes this cast throw
        /// InvalidCastException.
        /// </summary>
        [Browsable(false)]
        public Belvovan.Lib.xcPage ParentPage
        {
            get { return (Belvovan.Lib.xcPage)this.Page; }
        }
        /// <summary>
        /// Reads the page's property dictionary; the setter's body is empty, so assignments have no
        /// effect.
        /// </summary>
        public PropertyDict Properties
        {
            get
            {
                return ParentPage.Properties;
            }
            set
            {
            }
        }
        public string SessionId
        {
            get { return this.ParentPage.SessionId ; }
        }
        public System.Collections.Generic.List<string> AlertMsgs
        {
            set
            {
                this.ParentPage.AlertMsgs = value;
            }

            get
            {
                return this.ParentPage.AlertMsgs;
            }
        }
        public bool ShowSelectionOnError
        {
            get
            {
                return this.ParentPage.ShowSelectionOnError;
            }
            set
            {
                this.ParentPage.ShowSelectionOnError = value;
            }
        }
        /// <summary>
        /// A missing entry is stored as false on first read, so the flag always exists in view
        /// state afterwards.
        /// </summary>
        public bool TermSetChanged
        {
            get
            {
                if (ViewState["TermSetChanged"] == null)
                {
                    ViewState["TermSetChanged"] = false;
                }
                return Convert.ToBoolean(ViewState["TermSetChanged"]);
            }
            set
            {
                ViewState["TermSetChanged"] = value;
            }
        }

        /// <summary>
        /// Plain auto-properties, not kept in view state, so they must be set again on each
        /// request.
        /// </summary>
        public bool LoadAllTermSets
        {
            get; set;
        }

        public bool AutoPopulateTermStores
        {
            get; set;
        }

        /// <summary>
        /// Accepts every state, with an empty reason.
        /// </summary>
        public bool Validate(out string reason)
        {
            reason = string.Empty;
            return true;
        }
        /// <summary>
        /// The entries are cleared, but UpdateView only rebinds if a term set or term change is
        /// still flagged.
        /// </summary>
        public void Reset()
        {
            RadAutoCompleteBoxTerms.Entries.Clear();
            RadAutoCompleteBoxSelect.Entries.Clear();
            UpdateView();
        }

    }
}
