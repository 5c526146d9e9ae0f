/*
 * Serves as the profile-property dialog opened by the people editor's custom selection: the first
 * load reads the cached selection by xKey and lists user profile properties from the selection's
 * WAPs on the home farm. Choosing a property fills the value list from its choices, and OK sends
 * "name|value|display", or "clear" when nothing is chosen, to the opener through returnToParent. A
 * PrevChoice query value restores the earlier pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using xcAdmin.Logic;
using Belvovan.CommonCore;
using galsaRio.Logic;

namespace xcAdmin
{
    public partial class UserSelection : xcPage
    {
        /// <summary>
        /// Filled only on the first load from the cache; on postbacks it stays null, and
        /// ProfileProp in ViewState is used instead.
        /// </summary>
        private List<PTTreeNode> selection;

        /// <summary>
        /// Property name to profile property, kept in ViewState so the selection-change postback
        /// can find choice lists.
        /// </summary>
        public Dictionary<string, UserProfileProperty> ProfileProp
        { 
            get { return (Dictionary<string, UserProfileProperty>)ViewState["ProfileProp"]; } 
            set { ViewState["ProfileProp"] = value; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, false);

            if (!IsPostBack)
            {
                if (Request.QueryString["xKey"] != null)
                {
                    selection = (List<PTTreeNode>)(xcCache.getStoredCacheObject(Request.QueryString["xKey"], true));
                }
                
                if (selection != null)
                {
                    LoadProfileProperties();
                    // PrevChoice has the form "name:value:display"; the property is reselected,
                    // its values loaded, then the value selected from the list or typed in when
                    // there is no list.
                    if (!string.IsNullOrEmpty(Request.QueryString["PrevChoice"]))
                    {
                        string[] prevChoice = Request.QueryString["PrevChoice"].Split(':');
                        ddlProfileProperty.FindItemByValue(prevChoice[0]).Selected = true;
                        ddlProfileProperty_SelectedIndexChanged(null, null);

                        if (ddlProfilePropValue.Items.Count > 0)
                            ddlProfilePropValue.SelectedValue = prevChoice[1];
                        else
                            ddlProfilePropValue.Text = prevChoice[1];   
                    }
                }

            }
        }

        private void LoadProfileProperties()
        {
            // This local shadows the ViewState property and is copied into it at the end.
            Dictionary<string, UserProfileProperty> ProfileProp = new Dictionary<string,UserProfileProperty>();
            var distincts = UserProfilesCommon.GetDistinctWAPs(selection);

            foreach (var keySet in distincts)
            {
                if (SPAccessA.IsHomeFarm(keySet.Key.ToString()))
                {
                    foreach (var wap in keySet.Value)
                    {
                        UserProfilesCommon.GetUserProfileProperties(wap, ProfileProp);
                    }
                }
            }

            // With no properties from any home-farm WAP the page throws instead of showing an
            // empty list.
            if (ProfileProp.Count == 0)
                throw new ControlPointException("Cannot  access user profile information.  Either a User Profile service application is not associated with WAPs in Selection or the Belvovan Service account does not have sufficient permissions to access the User Profile service application");

            var pplProps = from kv in ProfileProp.OrderBy(kv => kv.Value.DisplayName)
                           select kv.Value;

            ddlProfileProperty.DataSource = pplProps;
            ddlProfileProperty.DataValueField = "Name";
            ddlProfileProperty.DataTextField = "DisplayName";
            ddlProfileProperty.DataBind();

            // Placeholder at index 0; its text is what btnOK compares against to detect "no
            // property".
            ddlProfileProperty.Items.Insert(0, new RadComboBoxItem(xcAdminResources.Select));
            this.ProfileProp = ProfileProp;
        }

        protected void btnOK_Click(object sender, EventArgs e)
        {

            // A value is required only when a property is chosen; any alert stops the return.
            if (ddlProfileProperty.Text != xcAdminResources.Select)
            {
                if (ddlProfilePropValue.Text.Trim() == string.Empty)
                    this.AlertMsgs.Add(xcAdminResources.UserProfilePropValueIsRequired);
            }

            if (AlertMsgs.Count > 0)
            {
                this.SetAlertProperties(this.btnOK, updStatus);
                return;
            }

            string returnValue = "";
            if (ddlProfileProperty.Text == xcAdminResources.Select)
            {
                returnValue = "clear";
            }
            else
            {
                // Each part is encoded for JavaScript because the result is placed inside single
                // quotes in returnToParent.
                returnValue = String.Format("{0}|{1}|{2}",
                    ddlProfileProperty.SelectedValue.EncodeJavaScriptString(),
                    ddlProfilePropValue.Text.EncodeJavaScriptString(),
                    ddlProfileProperty.SelectedItem.Text.EncodeJavaScriptString());
            }

            string script = string.Format("returnToParent('{0}')", returnValue);
            ScriptManager.RegisterStartupScript(btnOK, typeof(Button), "OK", script, true);
        }

        /// <summary>
        /// Clears both the selection and the value list and text.
        /// </summary>
        protected void btnReset_Click(object sender, EventArgs e)
        {
            ddlProfileProperty.ClearSelection();
            ddlProfilePropValue.Items.Clear();
            ddlProfilePropValue.Text = "";
        }

        protected void ddlProfileProperty_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // Without the ViewState dictionary nothing changes, not even the focus script.
            var profiles = this.ProfileProp;

            if (profiles != null)
            {
                if (profiles.ContainsKey(ddlProfileProperty.SelectedValue))
                {
                    // A property with a choice list binds it; one without clears the values so
                    // free text can be typed, and DataBind runs either way.
                    string[] choices = profiles[ddlProfileProperty.SelectedValue].CoiceList;
                    if (choices != null)
                        ddlProfilePropValue.DataSource = choices;
                    else
                    {
                        ddlProfilePropValue.Items.Clear();
                        ddlProfilePropValue.Text = "";
                    }
                }
                else
                {
                    ddlProfilePropValue.Items.Clear();
                    ddlProfilePropValue.Text = "";
                }
                ddlProfilePropValue.DataBind();
                string script = "SetFocus();";
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), ddlProfilePropValue.ClientID, script, true); 
            }           
        }

    }
}
