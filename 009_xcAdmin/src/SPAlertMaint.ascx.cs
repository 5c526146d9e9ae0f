/*
 * Edits alert settings in a user control whose layout is chosen by FormUseMode: "MultiUpdate",
 * "Search" and "Set" each get their own branch, and any other value, including the empty default,
 * is rewritten to "Update". On the first request Page_Load fills the combo boxes from data tables
 * keyed by mode, applies the mode's visibility and sets the localized captions, so the host must
 * set FormUseMode before that first load. The ViewState-backed properties snapshot a control's
 * value the first time they are read and return that stored value on later postbacks until a
 * setter overwrites it. At PreRender, hidden fields holding localized labels are mapped back to
 * invariant combo values, and in Update mode the hidden alert time is parsed to preselect day and
 * hour. update_Click copies the hidden identifiers and the current control values into a new alert
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.Lib;

using xcAdmin.Logic;
using Telerik.Web.UI;
using System.Data;
using Belvovan.SPAccessAdmin;
using Belvovan.SPObjects;
using galsaRio.Logic;
using System.Globalization;
using System.Threading;
using Belvovan.CommonCore;

namespace xcAdmin
{
    public partial class SPAlertMaint : System.Web.UI.UserControl
    {
        /// <summary>
        /// An empty string here falls through to EnableControls' final branch, which stores
        /// "Update" back into this property.
        /// </summary>
        public  string FormUseMode
        {
            get
            {
                if (ViewState["FormUseMode"] == null)
                {
                    ViewState["FormUseMode"] = "";

                }
                return (string)ViewState["FormUseMode"];
            }
            set { ViewState["FormUseMode"] = value; }
        }

        /// <summary>
        /// Lazy snapshot: the first read copies the textbox into ViewState, and later reads return
        /// that copy even if the textbox changes afterwards.
        /// </summary>
        public string sAlertTitle
        {
            get
            {
                if (ViewState["sAlertTitle"] == null)
                {
                    ViewState["sAlertTitle"] = txtAlertTitle.Text;

                }
                return (string)ViewState["sAlertTitle"];
            }
            set { ViewState["sAlertTitle"] = value; }
        }

        /// <summary>
        /// Captures the picker's users through GetUsers(false) on first read; resetForm stores ""
        /// rather than null, so after a reset the picker is not read again.
        /// </summary>
        public string sPeopleList
        {
            get
            {
                if (ViewState["sPeopleList"] == null)
                {
                    ViewState["sPeopleList"] = pckUsers.pplEditor.GetUsers(false);

                }
                return (string)ViewState["sPeopleList"];
            }
            set { ViewState["sPeopleList"] = value; }
        }

        /// <summary>
        /// Stores the semicolon-joined display names built by GetUserNames the first time it is
        /// read.
        /// </summary>
        public string sUserNames
        {
            get
            {
                if (ViewState["sUserNames"] == null)
                {
                    ViewState["sUserNames"] = GetUserNames(pckUsers.pplEditor);

                }
                return (string)ViewState["sUserNames"];
            }
            set { ViewState["sUserNames"] = value; }
        }

        public string sEventType
        {
            get
            {
                if (ViewState["sEventType"] == null)
                {
                    ViewState["sEventType"] = ddEventTypes.SelectedValue;

                }
                return (string)ViewState["sEventType"];
            }
            set { ViewState["sEventType"] = value; }
        }

        public string sAlertType
        {
            get
            {
                if (ViewState["sAlertType"] == null)
                {
                    ViewState["sAlertType"] = ddAlertType.SelectedValue;

                }
                return (string)ViewState["sAlertType"];
            }
            set { ViewState["sAlertType"] = value; }
        }

        public string sFrequency
        {
            get
            {
                if (ViewState["sFrequency"] == null)
                {
                    ViewState["sFrequency"] = ddFrequency.SelectedValue;

                }
                return (string)ViewState["sFrequency"];
            }
            set { ViewState["sFrequency"] = value; }
        }

        public string sDay
        {
            get
            {
                if (ViewState["sDay"] == null)
                {
                    ViewState["sDay"] = ddDay.SelectedValue;

                }
                return (string)ViewState["sDay"];
            }
            set { ViewState["sDay"] = value; }
        }

        /// <summary>
        /// Reads the time picker's hour on first access; with no time selected, Nullable.Value
        /// throws InvalidOperationException.
        /// </summary>
        public int nHour
        {
            get
            {
                if (ViewState["nHour"] == null)
                {
                    ViewState["nHour"] = Convert.ToInt32(rtpTime.SelectedDate.Value.Hour);

                }
                return (int)ViewState["nHour"];
            }
            set { ViewState["nHour"] = value; }
        }

        /// <summary>
        /// Used only in Set mode: "alert3" shows rbAlerts3, "alert4" shows rbAlerts4, "alert8"
        /// shows rbAlerts5 to rbAlerts8, and the default "alert2" shows none of those.
        /// </summary>
        public string sRbMode
        {
            get
            {
                if (ViewState["sRbMode"] == null)
                {
                    ViewState["sRbMode"] = "alert2";

                }
                return (string)ViewState["sRbMode"];
            }
            set { ViewState["sRbMode"] = value; }
        }

        /// <summary>
        /// Defaults to true and is passed to GetSPEventTypes when the event-type list is built.
        /// </summary>
        public bool bSuppressDiscussion
        {
            get
            {
                if (ViewState["bSuppressDiscussion"] == null)
                {
                    ViewState["bSuppressDiscussion"] = true;

                }
                return (bool)ViewState["bSuppressDiscussion"];
            }
            set { ViewState["bSuppressDiscussion"] = value; }
        }


        /// <summary>
        /// Fixed base date; AddHours(6) on it gives the pickers their 6:00 default, and only the
        /// hour part is read later.
        /// </summary>
        public DateTime absDate = new DateTime(2010, 1, 3);
            


        /// <summary>
        /// Captions and list contents are set only on the first request, and ViewState restores
        /// them on postbacks.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Runs before EnableControls, which in Update mode clears the lists and calls
                // fillDropdowns again.
                fillDropdowns();
                EnableControls();
                lblAlertType.Text = xcAdminResources.AlertType;
                lblAlertTime.Text = xcAdminResources.AlertTime;
                lblFrequency.Text = xcAdminResources.AlertFrequency;
                lblAlertTitle.Text = xcAdminResources.AlertTitle;
                lblEventType.Text = xcAdminResources.SPAlertChangeType;
                lblFilter.Text = xcAdminResources.SendAlertsLabel;
                rbAnyChange.Text = xcAdminResources.Alerts_0;
                rbAnything.Text = xcAdminResources.Alerts_anything;
                rbAlertsView.Text = xcAdminResources.Alerts_view;
                rbAlerts1.Text = xcAdminResources.Alerts_1;
                rbAlerts2.Text = xcAdminResources.Alerts_2;
                rbAlerts3.Text = xcAdminResources.Alerts_3;
                rbAlerts4.Text = xcAdminResources.Alerts_4;
                rbAlerts5.Text = xcAdminResources.Alerts_5;
                rbAlerts6.Text = xcAdminResources.Alerts_6;
                rbAlerts7.Text = xcAdminResources.Alerts_7;
                rbAlerts8.Text = xcAdminResources.Alerts_8;
                btnUpdate.Text = xcAdminResources.Update;
                

            }
            // Handlers added in code are not persisted between requests, so they are attached on
            // every request, including postbacks; otherwise the button click and the frequency
            // change would not reach their methods.
            btnUpdate.Click += update_Click;
            PreRender += SPAlertMaint_PreRender;
            this.ddFrequency.SelectedIndexChanged += new Telerik.Web.UI.RadComboBoxSelectedIndexChangedEventHandler(ddFrequency_Click);
        }

        /// <summary>
        /// Returns every input to its mode default: time back to 6:00, rbAnyChange checked only in
        /// Set mode, and people and names emptied. It then reapplies EnableControls, which in
        /// Update mode also refills the lists.
        /// </summary>
        public void resetForm()
        {
            txtAlertTitle.Text = "";
            ddEventTypes.ClearSelection();
            ddFrequency.ClearSelection();
            ddAlertType.ClearSelection();
            ddDay.ClearSelection();
            rtpTime.Clear();
            rtpTime.SelectedDate = absDate.AddHours(6);
            if (FormUseMode == "Set")
            {

                rbAnyChange.Checked = true;
            }
            else
            {
                rbAnyChange.Checked = false;
            }
            
            rbAnything.Checked = false;
            rbAlerts1.Checked = false;
            rbAlerts2.Checked = false;
            rbAlerts3.Checked = false;
            rbAlerts4.Checked = false;
            rbAlerts5.Checked = false;
            rbAlerts6.Checked = false;
            rbAlerts7.Checked = false;
            rbAlerts8.Checked = false;
            rbAlertsView.Checked = false;

            pckUsers.pplEditor.SetCommaSeparatedAccounts("");
            this.sPeopleList = "";
            this.sUserNames = "";
            EnableControls();
            // Refreshes the three update panels so a partial postback shows the cleared values.
            updAlert.Update();
            updRow2.Update();
            UpdPnlRBs.Update();


        }

        /// <summary>
        /// Chooses visibility, enabled state and AutoPostBack by mode; frequency posts back in
        /// every mode except Search, and that postback drives CheckFrequency.
        /// </summary>
        public void EnableControls()
        {
            if (FormUseMode == "MultiUpdate")
            {
                ddFrequency.AutoPostBack = true;
                // Day and time start disabled and are enabled only by CheckFrequency once Daily or
                // Weekly is chosen.
                ddDay.Enabled = false;
                rtpTime.Enabled = false;
                rtpTime.Clear();

                btnUpdate.Visible = false;
                btnCancel.Visible = false;
                lblUsers.Visible = false;
                pckUsers.Visible = false;
                lblAlertType.Visible = false;
                ddAlertType.Visible = false;
                rbAnything.Visible = true;
                rbAnyChange.Visible = true;
                rbAlerts1.Visible = true;
                rbAlerts2.Visible = true;
                lblFilter.Visible = true;
                rbAlerts3.Visible = false;
                rbAlerts4.Visible = false;
                rbAlerts5.Visible = false;
                rbAlerts6.Visible = false;
                rbAlerts7.Visible = false;
                rbAlerts8.Visible = false;
                rbAlertsView.Visible = false;

            }
            else if (FormUseMode == "Search")
            {
                ddFrequency.AutoPostBack = false;
                // Search may run with no users selected, so the people editor is allowed to be
                // empty and the title caption changes to its "contains" wording.
                pckUsers.pplEditor.SetAllowEmpty(true);
                btnUpdate.Visible = false;
                btnCancel.Visible = false;
                ddDay.Visible = false;
                rtpTime.Visible = false;
                lblAlertTime.Visible = false;
                lblAlertType.Visible = true;
                ddAlertType.Visible = true;
                lblUsers.Visible = true;
                pckUsers.Visible = true;
                rbAnyChange.Visible = false;
                rbAnything.Visible = false;
                rbAlerts1.Visible = false;
                rbAlerts2.Visible = false;
                rbAlerts3.Visible = false;
                rbAlerts3.Visible = false;
                rbAlerts4.Visible = false;
                rbAlerts5.Visible = false;
                rbAlerts6.Visible = false;
                rbAlerts7.Visible = false;
                rbAlerts8.Visible = false;
                rbAlertsView.Visible = false;
                lblFilter.Visible = false;
                lblAlertTitle.Text = xcAdminResources.AlertTitleContains;
            }
            else if (FormUseMode == "Set")
            {
                // New alerts start with the "any change" filter checked and a 6:00 time, while day
                // and time stay disabled until a frequency is picked.
                rbAnyChange.Checked = true;
                ddFrequency.AutoPostBack = true;
                btnUpdate.Visible = false;
                btnCancel.Visible = false;
                ddDay.Visible = true;
                ddDay.Enabled = false;
                rtpTime.Visible = true;
                rtpTime.Enabled = false;
                rtpTime.SelectedDate = absDate.AddHours(6);
                lblAlertTime.Visible = true;
                lblAlertType.Visible = false;
                ddAlertType.Visible = false;
                lblUsers.Visible = true;
                pckUsers.Visible = true;

                if (sRbMode != "alert3")
                {
                    rbAlerts3.Visible = false;
                }
                else
                {
                    rbAlerts3.Visible = true;
                }

                if (sRbMode != "alert4")
                {
                    rbAlerts4.Visible = false;
                }
                else
                {
                    rbAlerts4.Visible = true;
                }

                if (sRbMode != "alert8")
                {
                    rbAlerts5.Visible = false;
                    rbAlerts6.Visible = false;
                    rbAlerts7.Visible = false;
                    rbAlerts8.Visible = false;
                }
                else
                {
                    rbAlerts5.Visible = true;
                    rbAlerts6.Visible = true;
                    rbAlerts7.Visible = true;
                    rbAlerts8.Visible = true;
                }
                
                rbAlertsView.Visible = false;
            }
            else
            {
                ddFrequency.AutoPostBack = true;
                // Saves the fallback mode, so PreRender's Update-only time handling applies on
                // this request and on later ones.
                FormUseMode = "Update";
                ddDay.Enabled = false;
                rtpTime.Enabled = false;
                btnUpdate.Visible = true;
                btnCancel.Visible = true;
                lblAlertTime.Visible = true;
                lblUsers.Visible = true;
                pckUsers.Visible = true;
                lblAlertType.Visible = false;
                ddAlertType.Visible = false;
                rbAnything.Visible = false;
                rbAnyChange.Visible = false;
                rbAlerts1.Visible = false;
                rbAlerts2.Visible = false;
                rbAlerts3.Visible = false;
                rbAlerts4.Visible = false;
                rbAlerts5.Visible = false;
                rbAlerts6.Visible = false;
                rbAlerts7.Visible = false;
                rbAlerts8.Visible = false;
                rbAlertsView.Visible = false;
                lblFilter.Visible = false;
                // fillDropdowns only appends, so the four lists are cleared first; otherwise the
                // first-load fill in Page_Load would leave every item twice.
                ddFrequency.Items.Clear();
                ddEventTypes.Items.Clear();
                ddDay.Items.Clear();
                ddAlertType.Items.Clear();
                fillDropdowns();
                
            }
        }

        /// <summary>
        /// Raised only when AutoPostBack is on; after enabling fields it refreshes updAlert so that
        /// only that panel is redrawn.
        /// </summary>
        public void ddFrequency_Click(object sender, Telerik.Web.UI.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            CheckFrequency();
            updAlert.Update();
        }

        /// <summary>
        /// Compares invariant item values: Daily enables the time only, Weekly enables day and
        /// time, and both reset the time to 6:00. Any other value, such as Immediate, disables
        /// both.
        /// </summary>
        public void CheckFrequency()
        {
            if (ddFrequency.SelectedValue == "Daily")
            {
                ddDay.Enabled = false;
                rtpTime.Enabled = true;
                rtpTime.SelectedDate = absDate.AddHours(6);
            }
            else if (ddFrequency.SelectedValue == "Weekly")
            {
                ddDay.Enabled = true;
                rtpTime.Enabled = true;
                rtpTime.SelectedDate = absDate.AddHours(6);
            }
            else
            {
                ddDay.Enabled = false;
                rtpTime.Enabled = false;
            }
        }

        /// <summary>
        /// The hidden fields carry localized display text, which is compared with resource strings
        /// to pick the invariant combo value; text that matches nothing leaves the current
        /// selection. Because PreRender follows the postback events, a matching hidden value
        /// reapplies its selection on every request.
        /// </summary>
        protected void SPAlertMaint_PreRender(object sender, EventArgs e)
        {
            if (hdFrequency.Value == xcAdminResources.Weekly)
            {
                ddFrequency.SelectedValue = "Weekly";
            }
            else if (hdFrequency.Value == xcAdminResources.Daily)
            {
                ddFrequency.SelectedValue = "Daily";
            }
            else if (hdFrequency.Value == xcAdminResources.Immediate)
            {
                ddFrequency.SelectedValue = "Immediate";
            }

            if (hdEventType.Value == xcAdminResources.Add)
            {
                ddEventTypes.SelectedValue = "Add";
            }
            else if (hdEventType.Value == xcAdminResources.All1)
            {
                ddEventTypes.SelectedValue = "All";
            }
            else if (hdEventType.Value == xcAdminResources.Discussion)
            {
                ddEventTypes.SelectedValue = "Discussion";
            }
            else if (hdEventType.Value == xcAdminResources.Delete)
            {
                ddEventTypes.SelectedValue = "Delete";
            }
            else if (hdEventType.Value == xcAdminResources.Modify)
            {
                ddEventTypes.SelectedValue = "Modify";
            }
                
            if (hdAlertType.Value == xcAdminResources.List)
            {
                ddAlertType.SelectedValue = "List";
            }
            else if (hdAlertType.Value == xcAdminResources.Item)
            {
                ddAlertType.SelectedValue = "Item";
            }

            // Stays DateTime.MinValue when the hidden time is empty, so the yesterday check below
            // fails and no day or hour is preselected.
            DateTime dtAlert = new DateTime();

            if (this.FormUseMode == "Update")
            {
                if (hdAlertTime != null && !string.IsNullOrEmpty(hdAlertTime.Value))
                {
                     CultureInfo enUS = System.Threading.Thread.CurrentThread.CurrentUICulture;
                     // Parses with the UI culture, so the hidden time must be written in that
                     // culture's format. A malformed value throws a FormatException.
                     dtAlert = DateTime.Parse(hdAlertTime.Value, enUS);
                }

                // Only alerts dated later than 24 hours before now have their day and hour
                // preselected.
                if (dtAlert > DateTime.Now.AddDays(-1))
                {
                    dtAlert = CheckAlertDate(dtAlert, hdFrequency.Value);                    
                }
            }
        }

        /// <summary>
        /// Ignores the incoming date and parses hdAlertTime again with the UI culture, which throws
        /// if the hidden value is empty or malformed. Unlike CheckFrequency, sFrequency here is the
        /// localized label. For a Weekly alert at 14:30 on a Tuesday, ddDay gets "Tuesday" and
        /// ddHour gets "14".
        /// </summary>
        public DateTime CheckAlertDate(DateTime dtAlert, string sFrequency)
        {
            if (hdAlertTime != null)
            {
                CultureInfo enUS = System.Threading.Thread.CurrentThread.CurrentUICulture;
                dtAlert = DateTime.Parse(hdAlertTime.Value, enUS);
                
                if (dtAlert > DateTime.Now.AddDays(-1))
                {
                    if (sFrequency == xcAdminResources.Weekly)
                    {
                        // DayOfWeek.ToString yields the English day names that fillDropdowns uses
                        // as ddDay values, so the selection matches whatever the UI language.
                        ddDay.SelectedValue = (dtAlert.DayOfWeek.ToString());
                        ddHour.SelectedValue =(dtAlert.Hour.ToString());
                    }
                    else if (sFrequency == xcAdminResources.Daily)
                    {
                        ddHour.SelectedValue = (dtAlert.Hour.ToString());
                    }
                }
            }
            return dtAlert;
        }

        /// <summary>
        /// Uses the raw combo values and the hidden identifiers. The day is copied only when a
        /// value exists, and the hour only when a time is picked; otherwise the object's own
        /// defaults remain.
        /// </summary>
        protected void update_Click(object sender, EventArgs e)
        {
            galsaRio.Logic.xcSharePointAlert alert = new galsaRio.Logic.xcSharePointAlert();

            alert.sAlertId = this.hdAlertGuid.Value;
            alert.sWebGuid = this.hdWebGuid.Value;
            alert.sSiteGuid = this.hdSiteGuid.Value;


            alert.sAlertTitle = txtAlertTitle.Text;
            alert.sEvent = ddEventTypes.SelectedValue;
            alert.sFrequency = ddFrequency.SelectedValue;

            if (ddDay.SelectedValue != null)
            {
                alert.sDay = ddDay.SelectedValue;
            }

            if (rtpTime.SelectedDate.HasValue)
            {
                alert.nHour = rtpTime.SelectedDate.Value.Hour;
            }
        }

        /// <summary>
        /// Overwrites the cached title with the textbox's current text, bypassing the lazy
        /// first-read snapshot.
        /// </summary>
        private void InitializeProperties()
        {
            this.sAlertTitle = this.txtAlertTitle.Text;
        }

        /// <summary>
        /// Each row's sLabel becomes the item text and sValue the item value. All four lists are
        /// appended to and never cleared here, so a caller filling twice must clear first, as
        /// EnableControls does in Update mode.
        /// </summary>
        protected void fillDropdowns()
        {
            DataTable dtFreq = galsaRio.Logic.SPAlertsCommon.GetFrequencyTypes(FormUseMode);
            DataTable dtET = galsaRio.Logic.SPAlertsCommon.GetSPEventTypes(FormUseMode, bSuppressDiscussion);
            DataTable dtAT = galsaRio.Logic.SPAlertsCommon.GetSPAlertTypes(FormUseMode);
            Telerik.Web.UI.RadComboBoxItem xitem;

            for (int itr = 0; itr < dtFreq.Rows.Count; itr++)
            {
                DataRow row = dtFreq.Rows[itr];
                RadComboBoxItem ddItem = new RadComboBoxItem(row["sLabel"].ToString(), row["sValue"].ToString());
                ddFrequency.Items.Add(ddItem);
            }

            for(int itr = 0; itr < dtET.Rows.Count; itr++)
            {
                DataRow row = dtET.Rows[itr];
                RadComboBoxItem ddItem = new RadComboBoxItem(row["sLabel"].ToString(),row["sValue"].ToString());
                ddEventTypes.Items.Add(ddItem);
            }

                // Day items take localized captions from local resources but keep fixed English
                // values, so saved and parsed days compare the same in every culture.
                xitem = new RadComboBoxItem(base.GetLocalResourceObject("ddDay_Sunday").ToString(), "Sunday");
                this.ddDay.Items.Add(xitem);
                xitem = new RadComboBoxItem(base.GetLocalResourceObject("ddDay_Monday").ToString(), "Monday");
                this.ddDay.Items.Add(xitem);
                xitem = new RadComboBoxItem(base.GetLocalResourceObject("ddDay_Tuesday").ToString(), "Tuesday");
                this.ddDay.Items.Add(xitem);
                xitem = new RadComboBoxItem(base.GetLocalResourceObject("ddDay_Wednesday").ToString(), "Wednesday");
                this.ddDay.Items.Add(xitem);
                xitem = new RadComboBoxItem(base.GetLocalResourceObject("ddDay_Thursday").ToString(), "Thursday");
                this.ddDay.Items.Add(xitem);
                xitem = new RadComboBoxItem(base.GetLocalResourceObject("ddDay_Friday").ToString(), "Friday");
                this.ddDay.Items.Add(xitem);
                xitem = new RadComboBoxItem(base.GetLocalResourceObject("ddDay_Saturday").ToString(), "Saturday");
                this.ddDay.Items.Add(xitem); 


             for (int itr = 0; itr < dtAT.Rows.Count; itr++)
             {
                DataRow row = dtAT.Rows[itr];
                RadComboBoxItem ddItem = new RadComboBoxItem(row["sLabel"].ToString(), row["sValue"].ToString());
                ddAlertType.Items.Add(ddItem);
             }
        }

        /// <summary>
        /// Starts from the account list with commas turned into semicolons. If the editor returns
        /// any entities, that list is replaced by their display names, each prefixed with ";", and
        /// the first character is dropped: names "A" and "B" give ";A;B" and then "A;B". The final
        /// Replace also turns commas inside a name into semicolons, so "X, Y" becomes "X; Y".
        /// </summary>
        public string GetUserNames(IxcPeopleEditor pplEd)
        {
            string dirty = "";
            dirty = pplEd.CommaSeparatedAccounts().Replace(",", ";");
            StringBuilder sb = new StringBuilder(50);
            foreach (galsaRio.Logic.CPUserEntity entity in pplEd.GetCPEntities(true, true))
            {
                sb.Append(";" + entity.DisplayName);
            }
            if (sb.Length > 0)
            {
                dirty = sb.ToString().Substring(1);
            }
            return dirty.Replace(",", ";");
        }
    }
}
