/*
 * Hosts a people picker: Initialize picks a client-side editor when the client object model is in
 * use or UsingClientInterface is set, and a server-side editor limited to users and security
 * groups otherwise, then adds it to the placeholder. Page_Load sets the picker scope, tooltips and
 * button visibility, and writes the client-side click scripts for browse and check names. Name
 * matches reported by the editor are bound to a list box and kept in the parent page's Properties;
 * the add and cancel handlers merge the chosen names into the editor text and then empty that
 * list. Custom selection caches the master page's selection and opens a profile-property dialog,
 * whose answer comes back through a hidden field that PreRender turns into the label text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Belvovan.Lib;
using Belvovan.CommonCore;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using xcAdmin.Logic;
using Belvovan.SPObjects;
using Belvovan.Core.OuterModel.UserControls;
using Belvovan.AdminBridge.Controls;
using galsaRio.Logic;

namespace xcAdmin
{
    public partial class PeopleEditorControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// Null until Initialize runs; Page_Init relies on that null to call Initialize only once,
        /// so a host that calls Initialize earlier is not overridden.
        /// </summary>
        public IxcPeopleEditor pplEditor = null;
        /// <summary>
        /// When UsingClientInterface is set, Initialize replaces this with the editor itself, so
        /// txtPeople and pplEditor then refer to the same control.
        /// </summary>
        public xcTextBox txtPeople = new xcTextBox();

        public ImageButton ButonBrowse
        {
            get { return btnBrowse; }
        }

        public ImageButton ButtonCheckNames
        {
            get { return pplEditor_checkNames; }
        }

        public ImageButton ButtonCustomSelection
        {
            get { return btnCustomSelection; }
        }

        public HtmlInputHidden ProfilePropSelection
        {
            get { return hiddenprofileprop; }
        }

        /// <summary>
        /// NameList and the scope code read Properties through this cast, so the control has to sit
        /// on an xcPage.
        /// </summary>
        private xcPage ParentPage
        {
            get { return (this.Page as xcPage); }
        }


        /// <summary>
        /// Must be set before Initialize; it forces the client editor even without the client
        /// object model and switches the callback script and button setup to their client variants.
        /// </summary>
        public bool UsingClientInterface;

        public bool isClientOM
        {
            get
            {
                return SPAccessC.isClientOM;
            }
        }

        /// <summary>
        /// Lazily creates an empty list; the key includes UniqueID so two pickers on one page keep
        /// separate lists, and setting null (as HidePeoplPickerEditorList does) makes the next read
        /// start a fresh empty list.
        /// </summary>
        public List<Belvovan.SPObjects.PickerName> NameList
        {
            get
            {
                if (ParentPage.Properties["PickerNameList" + this.UniqueID] == null)
                    ParentPage.Properties["PickerNameList" + this.UniqueID] = new List<Belvovan.SPObjects.PickerName>();

                return ParentPage.Properties["PickerNameList" + this.UniqueID] as List<Belvovan.SPObjects.PickerName>;
            }
            set { ParentPage.Properties["PickerNameList" + this.UniqueID] = value; }
        }

        /// <summary>
        /// Written lowercase ("true" or "false") into the browse dialog scripts as a JavaScript
        /// boolean.
        /// </summary>
        public Boolean MultiSelect = true;
        /// <summary>
        /// When not null, copied into the editor text before check-names validation in client
        /// modes.
        /// </summary>
        public String TextHolder;

        protected void Page_Init(object sender, EventArgs e)
        {
            if (pplEditor == null)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Builds the editor and attaches it to ControlPlaceHolder; the ClientID used by every
        /// script below comes from the ID given here.
        /// </summary>
        public void Initialize()
        {
            //preparing the control
            if (SPAccessC.isClientOM || UsingClientInterface)
            {
                pplEditor = Belvovan.SPAccessAdmin.SPACompatible.CreateClientPeopleEditor();

                // With the client interface forced on a server that has no hosted site
                // collections, adds one entry keyed by Guid.Empty pointing at the configuration
                // root site URL so the collection is not empty.
                if (UsingClientInterface && !SPAccessC.isClientOM && SPAccessC.HostedSiteCollections.Count == 0)
                    SPAccessC.HostedSiteCollections.Add(Guid.Empty, SPAccessC.GetCPConfigurationRootSite().Url);
                
                if (UsingClientInterface)
                {
                    // The cast assumes the client factory returns an xcPeopleEditorClient that is
                    // also an xcTextBox, since txtPeople is assigned from the same object.
                    xcPeopleEditorClient pplEdt = ((xcPeopleEditorClient)pplEditor);
                    pplEdt.Font.Name = "Tahoma";
                    pplEdt.Font.Size = FontUnit.Point(10);
                    pplEdt.Columns = 100;
                    txtPeople = (xcTextBox)pplEditor;
                    // Makes text changes in the editor post back to the server.
                    txtPeople.AutoPostBack = true;
                }

            }
            else
            {
                pplEditor = new xcPeopleEditor();
                ((xcPeopleEditor)pplEditor).ShowCreateButtonInActiveDirectoryAccountCreationMode = true;
                ((xcPeopleEditor)pplEditor).SelectionSet = "User,SecGroup";
            }

            // Only WebControl implementations are configured and placed on the page; the fixed ID
            // "pplEditor" is the base of the editor's ClientID.
            if (pplEditor as WebControl != null)
            {
                (pplEditor as WebControl).Enabled = true;
                (pplEditor as WebControl).Visible = true;
                (pplEditor as WebControl).EnableViewState = true;
                (pplEditor as WebControl).TabIndex = 0;
                (pplEditor as WebControl).ID = "pplEditor";
                ControlPlaceHolder.Controls.Add(pplEditor as WebControl);
                if (SPAccessC.isClientOM || UsingClientInterface)
                {
                    (pplEditor as WebControl).CssClass = "usereditor";
                }
            }

            // The editor's own buttons are hidden; the image buttons of this control stand in for
            // them.
            pplEditor.SetShowButtons(false);
            pplEditor.SetValidatorEnabled(true);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every load, postbacks included; RegisterJavaScript itself checks which
            // scripts are already registered.
            RegisterJavaScript();

            string targetURL = "";

            if (!this.Page.IsPostBack)
            {
                // The Version hidden field is appended to the client browse script below; a
                // HiddenField keeps its value across postbacks, so setting it on the first load is
                // enough.
                Version.Value = Belvovan.SPAccessCore.SPVersion.Version.ToString();

                SetPeoplePickerScope();
                pplEditor.SetToolTip(xcAdminResources.Pleaseenterusernamelistseparatedbysemicolons);

                // Client object model: only check names is offered, browse and custom selection
                // are hidden.
                if (SPAccessC.isClientOM)
                {
                    pplEditor_checkNames.Visible = true;
                    btnBrowse.Visible = false;
                    btnCustomSelection.Visible = false;

                }
                else
                {
                    // For OSS-SPDM 105 and 106 Browse feature is enabled
                    bool visibility = true;
                    System.Version Spversion = SPAccessC.GetSharePointBuildVersion();
                    // Browse is hidden for major version SPV15, minor 0, build below 4481; e.g.
                    // build 15.0.4400 hides it, 15.0.4481 shows it.
                    if (Spversion.Major == SPVersion.SPV15 && Spversion.Minor == 0 && Spversion.Build < 4481)
                        visibility = false;
                    btnBrowse.Visible = visibility;
                    pplEditor_checkNames.ToolTip =  this.GetLocalResourceObject("pplEditor_checkNamesResource1.ToolTip").ToString();
                    btnBrowse.ToolTip = this.GetLocalResourceObject("btnBrowseResource1.ToolTip").ToString();
                    btnCustomSelection.ToolTip = this.GetLocalResourceObject("btnCustomSelectionResource1.ToolTip").ToString();
                }
            }
            else if (UsingClientInterface)
            {
                pplEditor_checkNames.Visible = true;
                pplEditor.SetValidatorEnabled(true);
                btnBrowse.Visible = true;
                pplEditor_checkNames.ToolTip =this.GetLocalResourceObject("pplEditor_checkNamesResource1.ToolTip").ToString();
                btnBrowse.ToolTip = this.GetLocalResourceObject("btnBrowseResource1.ToolTip").ToString();
            }

            // Event handlers are not kept between requests in ASP.NET, so they are attached again
            // on every load.
            if (SPAccessC.isClientOM || UsingClientInterface)
            {
                pplEditor_checkNames.Click += new ImageClickEventHandler(pplEditor_checkNames_Click);
                pplEditor.SetStatus += new SetStatusDelegate(pplEditor_SetStatus);
                pplEditor.SetPickerList += new SetPickerListDelegate(pplEditor_SetEditorList);

                // The app setting, when present, replaces the empty target URL and is refined
                // against the editor before being used.
                if (!string.IsNullOrEmpty(Belvovan.Lib.LibCommon.getAppSettings("PEOPLEPICKERLOOKUPURL")))
                {
                    targetURL = Belvovan.Lib.LibCommon.getAppSettings("PEOPLEPICKERLOOKUPURL");
                    targetURL = CPPeopleEditor.RefineTargetUrl(targetURL, pplEditor);
                }

                // E.g. empty target, editor client id "ctl_pplEditor", MultiSelect true and
                // version V give "OpenClientDialog('','',ctl_pplEditor_Client,true,V); return
                // false;"; the callback is the _Client function from RegisterJavaScript, passed
                // unquoted as a function reference, and return false stops the postback.
                btnBrowse.OnClientClick = "OpenClientDialog" + "('" + targetURL + "'" + ",''," + pplEditor.ClientID().ToString() + "_Client," + MultiSelect.ToString().ToLower() + "," + Version.Value + "); return false;";
            }
            else
                AddClientScriptsforCustomButtons(targetURL);

            // PreRender runs after click handlers, so the profile label reflects any change they
            // made.
            this.PreRender += new EventHandler(PeopleEditorControl_PreRender);

            // Cleared on each load; PreRender refills it from the hidden field, and SetStatus may
            // set it during the request.
            lblProfileProp.Text = "";

        }

        /// <summary>
        /// Sets the label on the server and also through a startup script, encoding the status with
        /// JavaScriptStringEncode so quotes in it cannot end the JavaScript string literal.
        /// </summary>
        void pplEditor_SetStatus(object sender, StatusArgs args)
        {
            lblProfileProp.Text = args.Status;

            var jsText = @" var lblProperty =document.getElementById('" + lblProfileProp.ClientID + "');" +
                          "lblProperty.innerText = '" + HttpUtility.JavaScriptStringEncode(args.Status) + "';";

            ScriptManager.RegisterStartupScript(this, this.GetType(), "pplEditor_SetStatus", jsText, true);

        }

        /// <summary>
        /// The matches become NameList and are bound showing ResolvedName and storing
        /// UnresolvedName as the value; an empty list hides the list box and the add and cancel
        /// buttons and binds null.
        /// </summary>
        void pplEditor_SetEditorList(object sender, PickerListArgs args)
        {
            var list = args.GetMatches();

            NameList = list;
            pplEditorList.DataTextField = "ResolvedName";
            pplEditorList.DataValueField = "UnresolvedName";

            pplEditorList.Visible = list.Count > 0;
            btnAddUser.Visible = list.Count > 0;
            btnCancelUser.Visible = list.Count > 0;

            pplEditorList.DataSource = (list.Count > 0 ? list : null);
            pplEditorList.DataBind();
        }

		/// <summary>
		/// Refreshes the master's update panel only for the client object model on the report page
		/// under an xcAdminActions master.
		/// </summary>
		private void pplEditor_UpdatePeoplePickerPanel(object sender)
		{
			if (SPAccessC.isClientOM && this.Page.GetType().Name == "xcreport_aspx" && this.Page.Master is xcAdminActions)
			{
				(this.Page.Master as xcAdminActions).updP1();
			}
		}

        /// <summary>
        /// In client modes TextHolder, when set, overwrites the editor text before ValidateUsers
        /// runs.
        /// </summary>
        private void pplEditor_checkNames_Click(object sender, ImageClickEventArgs e)
        {
            if (SPAccessC.isClientOM || UsingClientInterface) 
            {
                if (TextHolder != null)
                    (pplEditor as xcTextBox).Text = TextHolder;
            }
            
            pplEditor.ValidateUsers();
        }

        void PeopleEditorControl_PreRender(object sender, EventArgs e)
        {
            // Custom profile selection is hidden unless MOSS is installed and the farm is not
            // Foundation only.
            if (!SPAccessC.isMossInstalled() || SPAccessC.IsFoundationOnly())
            {
                btnCustomSelection.Visible = false;
            }

            // The hidden value has the form "name:value:display" written by OnProfileClientClose;
            // e.g. "Dept:Sales:Department" yields the label "Department : Sales".
            if (hiddenprofileprop.Value != string.Empty)
            {
                string[] prop = hiddenprofileprop.Value.Split(':');
                lblProfileProp.Text = prop[2] + " : " + prop[1];
            }
            else
            {
                // Under the client object model the label keeps whatever SetStatus wrote during
                // the request.
                if (!isClientOM)
                {
                    lblProfileProp.Text = "";
                }
            }
        }

        /// <summary>
        /// Recomputes the scope and tooltip when the report page reloads, since Page_Load does that
        /// only on the first load.
        /// </summary>
        public void xcReport_Reload()
        {
            SetPeoplePickerScope();
            pplEditor.SetToolTip(xcAdminResources.Pleaseenterusernamelistseparatedbysemicolons);
        }

        /// <summary>
        /// The common scope of the selection, or of the objects in the URL when there is no
        /// selection, is computed once and cached in the page's Properties under "COMMONSCOPE".
        /// </summary>
        protected void SetPeoplePickerScope()
        {
            // OSS Scalability enhancement
            if (this.Page != null && (this.Page as xcPage).Properties["COMMONSCOPE"] == null)  
            {
                List<galsaRio.Logic.PTTreeNode> nodes = Selection1.getSelection(this.Page as xcPage);
                if (nodes == null)
                    nodes = Logic.MenuCommon.GetObjectFromURL(this.Page as xcPage, false) as List<galsaRio.Logic.PTTreeNode>;

                galsaRio.Logic.PTTreeNode pTTn = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.getCommonScope(nodes);
                (this.Page as xcPage).Properties["COMMONSCOPE"] = pTTn;
            }

            // Index 0 holds the top type, 1 the guid and 2 the farm id; the scope is set only when
            // that farm id is this farm's id.
            string[] topTypeAndGuid = Logic.Actions.GetTopTypeAndTopGuid(this.Page as xcPage);
            if (topTypeAndGuid[2] != SPAccessC.GetFarmId().ToString())  // OSS Scalability
                return;
            try
            {
                // OSS Scalability enhancement
                if (topTypeAndGuid[0] == "WEB")
                {
                    // for a top type of WEB the site (web) id is used, not the root guid
                    topTypeAndGuid[1] = "";
                    // For WEB the guid comes from the query string, RootGuid first and SiteGuid
                    // second, and stays empty when neither is present.
                    if (this.Page.Request.QueryString["RootGuid"] != null)
                        topTypeAndGuid[1] = this.Page.Request.QueryString["RootGuid"].ToString();
                    else if (this.Page.Request.QueryString["SiteGuid"] != null)
                        topTypeAndGuid[1] = this.Page.Request.QueryString["SiteGuid"].ToString();
                }

                // An empty or non-guid value leaves the scope unchanged; any exception is shown as
                // a message with the exception text appended.
                if (galsaRio.Logic.Common.IsGuid(topTypeAndGuid[1]))
                    pplEditor.SetScopeIdByTypeGuid(topTypeAndGuid[0], new Guid(topTypeAndGuid[1]));
            }
            catch (Exception ex)
            {
                MenuCommon.ShowMessage(this, "Error Message", xcAdminResources.RecentlyCreatedSiteRefreshSharePointHierarchy + ex.Message, null);
            }

        }

        /// <summary>
        /// The passed targetURL is used only when the app setting is absent; Page_Load passes an
        /// empty string.
        /// </summary>
        public void AddClientScriptsforCustomButtons(string targetURL)
        {
            #region add client scripts
            if (!string.IsNullOrEmpty(Belvovan.Lib.LibCommon.getAppSettings("PEOPLEPICKERLOOKUPURL")))
            {
                targetURL = Belvovan.Lib.LibCommon.getAppSettings("PEOPLEPICKERLOOKUPURL");
                targetURL = CPPeopleEditor.RefineTargetUrl(targetURL, pplEditor);
            }
            // The scope id is passed without hyphens, e.g. a guid with dashes becomes 32 hex
            // digits; the editor ClientID is unquoted, so it refers to the callback function
            // registered in RegisterJavaScript.
            btnBrowse.OnClientClick = "OpenDialog" + "('" + targetURL + "'" + ",'" + pplEditor.ScopeId().ToString().Replace("-", "") + "'" + "," + pplEditor.ClientID() + "," + this.MultiSelect.ToString().ToLower() + "); return false;";

            // Check names runs as a client callback: reads the editor text, shows a wait cursor
            // and calls WebForm_DoCallback on the editor's name formed by replacing '_' with '$',
            // returning false so no postback happens.
            pplEditor_checkNames.OnClientClick = "var arg=getUplevel('" + pplEditor.ClientID() + "');" +
                                                "var ctx='" + pplEditor.ClientID() + "';" +
                                                "EntityEditorSetWaitCursor(ctx);" +
                                                "WebForm_DoCallback('" + pplEditor.ClientID().Replace('_', '$') + "',arg,EntityEditorHandleCheckNameResult,ctx,EntityEditorHandleCheckNameError,true);" +
                                                "return false;";
            #endregion
        }

        /// <summary>
        /// Registers a function named after the editor ClientID (with a _Client suffix in client
        /// mode) that the browse dialog calls with the picked XML; the key check keeps it from
        /// being registered twice.
        /// </summary>
        protected void RegisterJavaScript()
        {
            if (!this.Page.ClientScript.IsStartupScriptRegistered(pplEditor.ClientID()))
            {
                if (UsingClientInterface)
                {
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), pplEditor.ClientID(), "<script language='javascript'> function " + pplEditor.ClientID() + "_Client(xml)" +
                               "{if(xml==null) return; var ctx='" + pplEditor.ClientID() + "';" +
                               "ClientEntityEditorCallback(xml,ctx); } </script>");
                }
                else
                {
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), pplEditor.ClientID(), "<script language='javascript'> function " + pplEditor.ClientID() + "(xml)" +
                               "{if(xml==null) return; var ctx='" + pplEditor.ClientID() + "';" +
                               "EntityEditorCallback(xml,ctx); } </script>");
                }
            }

            // Defines TgWrMsg<ClientID>(s), which shows or hides the warning label with jQuery.
            string script = @"function TgWrMsg" + pplEditor.ClientID() + @"(s) {";
            script += @"if (s) {$(""#" + lblWarningMessage.ClientID + @""").show();} else {$(""#" + lblWarningMessage.ClientID + @""").hide();}}";
            if (!this.Page.ClientScript.IsStartupScriptRegistered("TgWrMsg" + pplEditor.ClientID()))
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "TgWrMsg" + pplEditor.ClientID(), script, true);

            // The warning is shown when the selection includes custom authentication; the call
            // goes through ScriptManager so it also runs after partial postbacks.
            bool showwarning = galsaRio.Logic.Common.DoesSelectionIncludeCustomAuthentication(Selection1.getSelection(this.Page as xcPage));
            script = @"TgWrMsg" + pplEditor.ClientID() + @"(" + showwarning.ToString().ToLower() + ");";
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "TgWrMsgC" + pplEditor.ClientID(), script, true);
        }

        /// <summary>
        /// Caches the master's selection list under a fresh key so ProfilePropSelection.aspx can
        /// read it by xKey, then registers script that defines and calls the dialog opener.
        /// </summary>
        protected void btnCustomSelection_Click(object sender, EventArgs e)
        {
            string jScript = "";
            string xKey = xcCache.GenUniqueKey();

            xcCache.StoreCacheObject(((xcAdminActions) this.Page.Master).Selection.SelectionList, 
                                        xKey, galsaRio.Logic.CoreCommon.GetUIChacheExpiration());

            jScript = GetDynamicJavaScript();
            jScript += " " + this.UniqueID + "OpenCustomSelectionWindow('" + xKey + "');";

            ScriptManager.RegisterStartupScript(this, this.GetType(), "LaunchProfilePropertiesWindow", jScript, true);

            if (this.Page.Master is xcAdminActions)
            {
                (this.Page.Master as xcAdminActions).updP1();
            }
        }
        
        /// <summary>
        /// Builds two functions prefixed with UniqueID so several controls on a page do not clash:
        /// one opens the dialog, passing xKey and the current hidden value as PrevChoice, the other
        /// handles its close.
        /// </summary>
        protected string GetDynamicJavaScript()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("function " + this.UniqueID + "OpenCustomSelectionWindow(xKey) {" +
                        @"debugger; TogglePanel('DivAdvancedContent', false); var hidSelection = document.getElementById('" + hiddenprofileprop.ClientID + "');");
            sb.Append("var url = 'ProfilePropSelection.aspx?xKey=' + xKey + '&PrevChoice=' + hidSelection.value;");
            sb.Append("var oWnd = radOpenCP(url, 'Profile Picker');");
            sb.Append("oWnd.setSize(400, 250);");
            sb.Append("oWnd.set_title('Select Profile and Value');");
            sb.Append("oWnd.add_close(" + this.UniqueID + "OnProfileClientClose);");
            sb.Append("oWnd.set_behaviors(Telerik.Web.UI.WindowBehaviors.Move + Telerik.Web.UI.WindowBehaviors.Close);");
            sb.Append("oWnd.set_modal(true);");
            sb.Append("oWnd.center(true); } ");

            sb.Append("function " + this.UniqueID + "OnProfileClientClose(oWnd) {");
            // A returned "clear" empties the hidden field and label; otherwise
            // "name|value|display" is stored as "name:value:display", e.g. "Dept|Sales|Department"
            // gives label "Department : Sales".
            sb.Append("if(oWnd.argument!=null) { var returnValue = oWnd.argument; if(returnValue !=  null) {");
            sb.Append("var hidProperty =document.getElementById('" + hiddenprofileprop.ClientID + "') ; var lblProperty =document.getElementById('" + lblProfileProp.ClientID + "');");
            sb.Append(@"if (returnValue == 'clear') { hidProperty.value= ''; lblProperty.innerText =''; }");
            sb.Append(@"else { var returnValueParts = returnValue.split('|'); hidProperty.value =  returnValueParts[0] + ':' + returnValueParts[1] + ':' + returnValueParts[2];");
            // Browsers with document.all get innerText, others textContent.
            sb.Append(@"if(document.all) lblProperty.innerText = returnValueParts[2] + ' : ' + returnValueParts[1];");
            sb.Append(@"else lblProperty.textContent  = returnValueParts[2] + ' : ' + returnValueParts[1]; }");
            sb.Append("} } }");

            return sb.ToString();

        }

		/// <summary>
		/// On the report page with the client object model, the selection is read from the list
		/// box's posted client state field instead of SelectedItems.
		/// </summary>
		protected void btnAddUser_Click(object sender, EventArgs e)
        {
            if (SPAccessC.isClientOM && this.Page.GetType().Name == "xcreport_aspx") 
            {
                string clientSelections = this.Page.Request.Form[pplEditorList.ClientID + "_ClientState"];
                // Splitting the state on double quotes puts the part after the "selectedIndices"
                // key at index+1; e.g. ":[0,2]," trimmed by Substring(2, Length-4) leaves "0,2",
                // split into "0" and "2".
                string[] selections = clientSelections.Split(new string[] { "\"" }, StringSplitOptions.None);
                List<string> selectednames = new List<string>();

                for (int index = 0; index < selections.Length; index++)
                {
                    if (selections[index] == "selectedIndices")
                    {
                        selectednames = selections[index + 1].Substring(2, selections[index + 1].Length - 4).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        break;
                    }
                }

                if (selectednames.Count > 0)
                {
                    foreach (string col in selectednames)
                    {
                        // Marks those items selected so the SelectedItems loop below sees them.
                        int ix = Convert.ToInt32(col);
                        pplEditorList.Items[ix].Selected = true;
                    }
                }
            } 

            if (pplEditorList.SelectedItems != null && pplEditorList.SelectedItems.Count > 0)
			{
                // Editor text is split on ';' into the names currently entered.
                List<string> currentnames = (pplEditor as xcTextBox).Text.Split(';').ToList();
				foreach (Telerik.Web.UI.RadListBoxItem selection in pplEditorList.SelectedItems)
				{
                    // The shown text minus its " (value)" suffix is the resolved name; e.g. item
                    // "A B C (abc)" with value "abc" gives "A B C", which replaces "abc" in the
                    // text, or removes "abc" if "A B C" is already there; a name not found is
                    // appended.
                    string name = selection.Text.Replace(" (" + selection.Value + ")", "").Trim();
                    int ix = currentnames.IndexOf(selection.Value);

                    if (ix > -1)
                    {
                        if (currentnames.Contains(name))
                            currentnames.RemoveAt(ix);
                        else
                            currentnames[ix] = name;
                    }
                    else
                    {
                        currentnames.Add(name);
                    }
				}
                (pplEditor as xcTextBox).Text = String.Join(";", currentnames.ToArray<string>());
			}

			// The match list is hidden whether or not anything was chosen.
			HidePeoplPickerEditorList();
		}

		protected void btnCancelUser_Click(object sender, EventArgs e)
		{
			HidePeoplPickerEditorList();
		}

		/// <summary>
		/// Clears NameList and the data source, hides the list and its buttons, then refreshes the
		/// report panel where that applies.
		/// </summary>
		protected void HidePeoplPickerEditorList()
		{
            NameList = null;
			pplEditorList.DataSource = null;
			pplEditorList.Visible = false;
			btnAddUser.Visible = false;
			btnCancelUser.Visible = false;

			pplEditor_UpdatePeoplePickerPanel(this);
		}

		/// <summary>
		/// Enables or disables the editor and all three image buttons together.
		/// </summary>
		public void SetAllEnabled(bool enabled)
		{
			pplEditor.SetEnabled(enabled);
			this.ButonBrowse.Enabled = enabled;
			this.ButtonCheckNames.Enabled = enabled;
			this.ButtonCustomSelection.Enabled = enabled;
		}
    }

}
