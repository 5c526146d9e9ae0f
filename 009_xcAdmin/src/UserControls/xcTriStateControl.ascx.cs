/*
 * Shows a repeater of settings in which each row holds a hidden key, a label and three radio
 * buttons for Set, Clear and Leave. The first request binds DataSource, and item binding fills
 * each row from the data members named by KeyDataMember, SettingDataMember and TriStateDataMember,
 * checking Set for true, Clear for false and Leave for null. GetDataFromTriStateControl reads the
 * rows back as key and nullable-bool pairs. The header row is hidden unless ShowHeader is set, and
 * its labels can call a client-side SelectAll function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.AdminBridge.Logic.Data;

namespace xcAdmin.UserControls
{
    public partial class xcTriStateControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// These IDs must match the control IDs in the repeater template, since rows are read with
        /// FindControl.
        /// </summary>
        private const string KeyControlId = "KeyControlId";
        private const string SettingControlId = "SettingControlId";
        private const string LeaveControlId = "LeaveControlId";
        private const string SetControlId = "SetControlId";
        private const string UnSetControlId = "UnSetControlId";

        /// <summary>
        /// Default header texts, used whenever the matching header property is null or empty.
        /// </summary>
        private const string SetHeader = "Set";
        private const string UnSetHeader = "Clear";
        private const string LeaveHeader = "Leave";
        private const string SettingHeader = "Setting";
        
        private string _keyDataMember;
        private string _settingDataMember;
        private string _triStateDataMember;
        private string _setHeaderText;
        private string _unSetHeaderText;
        private string _leaveHeaderText;
        private string _settingHeaderText;
        private bool _enableSelectAll;
        private bool _showHeader;

        /// <summary>
        /// Maps header text to target control ID. It is built in the constructor, before any
        /// property can be assigned, so its keys are the four default texts and later header-text
        /// assignments do not change it.
        /// </summary>
        private Dictionary<string, string> HeaderToControl;

        public xcTriStateControl()
        {
            HeaderToControl = new Dictionary<string, string>()
                                  {
                                      {SetHeaderText, SetControlId},
                                      {UnSetHeaderText, UnSetControlId},
                                      {LeaveHeaderText, LeaveControlId},
                                      {SettingHeaderText, SettingControlId}
                                  };
        }

        /// <summary>
        /// Passed straight to the repeater. Binding happens only on the first request, so it must
        /// be set before Page_Load on that request.
        /// </summary>
        [System.ComponentModel.Description("The datasource IEnumerable<T> for the control.  Does not get updated.")]
        public object DataSource
        {
            get
            {
                return rpt.DataSource;
            }
            set
            {
                rpt.DataSource = value;
            }
        }
        [System.ComponentModel.Description("The key to identify T when returned along with any changes.")]
        public string KeyDataMember
        {
            get { return _keyDataMember; }
            set { _keyDataMember = value; }
        }
        [System.ComponentModel.Description("The setting descriptions from T.")]
        public string SettingDataMember
        {
            get { return _settingDataMember; }
            set { _settingDataMember = value; }
        } 
        [System.ComponentModel.Description("The state of the setting in T. One of Set/UnSet/Leave.")]
        public string TriStateDataMember
        {
            get { return _triStateDataMember; }
            set { _triStateDataMember = value; }
        } 
        [System.ComponentModel.Description("The header text to use for Set column.")]
        public string SetHeaderText
        {
            get { return String.IsNullOrEmpty(_setHeaderText) ? SetHeader : _setHeaderText; }
            set { _setHeaderText = value; }
        }
        [System.ComponentModel.Description("The header text to use for UnSet column.")]
        public string UnSetHeaderText
        {
            get { return String.IsNullOrEmpty(_unSetHeaderText) ? UnSetHeader : _unSetHeaderText; }
            set { _unSetHeaderText = value; }
        }
        [System.ComponentModel.Description("The header text to use for Leave column.")]
        public string LeaveHeaderText
        {
            get { return String.IsNullOrEmpty(_leaveHeaderText) ? LeaveHeader : _leaveHeaderText; }
            set { _leaveHeaderText = value; }
        }
        [System.ComponentModel.Description("The header text to use for Setting column.")]
        public string SettingHeaderText
        {
            get { return String.IsNullOrEmpty(_settingHeaderText) ? SettingHeader : _settingHeaderText; }
            set { _settingHeaderText = value; }
        }
        [System.ComponentModel.Description("Whether to make headers clickable to select all options in row.")]
        public bool EnableSelectAll
        {
            get { return _enableSelectAll; }
            set { _enableSelectAll = value; }
        }
        [System.ComponentModel.Description("Whether to show header.")]
        public bool ShowHeader
        {
            get { return _showHeader; }
            set { _showHeader = value; }
        }
        /// <summary>
        /// Returns one entry per repeater row in row order, built from the radio states posted back
        /// by the user.
        /// </summary>
        public List<TriStateSetting> GetDataFromTriStateControl()
        {
            var result = new List<TriStateSetting>();
            foreach (var item in rpt.Items)
            {
                result.Add(GetTriStateSettingFromRow((RepeaterItem)item));
            }
            return result;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Binding only on the first request lets postbacks rebuild the rows from the
            // repeater's view state, keeping the user's radio choices.
            if (!IsPostBack)
            {
                rpt.DataBind();
            }
        }

        protected void OnItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Header)
            {
                UpdateHeaderRow(e.Item);
            }
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                UpdateControlsInRow(e.Item);
            }
        }

        /// <summary>
        /// Each control is cast to its expected type; a control missing from the row gives a null
        /// entry.
        /// </summary>
        private Dictionary<string, Control> GetControlsInRow(RepeaterItem item)
        {
            var lblKey = (HiddenField)item.FindControl(KeyControlId);
            var lblSetting = (Label)item.FindControl(SettingControlId);
            var radSet = (RadioButton)item.FindControl(SetControlId);
            var radUnSet = (RadioButton)item.FindControl(UnSetControlId);
            var radLeave = (RadioButton)item.FindControl(LeaveControlId);

            return new Dictionary<string, Control>()
                {
                    {KeyControlId, lblKey},
                    {SettingControlId, lblSetting},
                    {SetControlId, radSet},
                    {UnSetControlId, radUnSet},
                    {LeaveControlId, radLeave}
                };
        }
        /// <summary>
        /// For each of the four header labels, its text is looked up in HeaderToControl. When a
        /// label matches no key, the target ID and header text from the previous matching label are
        /// reused, and for the first label both are empty strings. The Setting column is never made
        /// clickable; any other label is made clickable when EnableSelectAll is on, and otherwise
        /// its text is set to the header text.
        /// </summary>
        private void UpdateHeaderRow(RepeaterItem item)
        {
            if (!ShowHeader)
            {
                var triStateHeader = item.FindControl("triStateHeader") as System.Web.UI.HtmlControls.HtmlGenericControl;
                if (triStateHeader != null)
                {
                    triStateHeader.Attributes.Add("style", "display: none;");
                }
                return;
            }

            var headers = new string[] { "lblSetting", "lblSet", "lblUnSet", "lblLeave" };
            string enumHeader = string.Empty;
            string targetControlId = string.Empty;

            foreach (var header in headers)
            {
                var control = (Label)item.FindControl(header);
                if (control != null)
                {
                    string mappedControlId;
                    if (HeaderToControl.TryGetValue(control.Text, out mappedControlId)) //get the control ID for setting, set, etc
                    {
                        targetControlId = mappedControlId;
                        enumHeader = HeaderToControl.Keys.FirstOrDefault(h => h == control.Text);
                    }
                    if (EnableSelectAll && targetControlId != SettingControlId)
                    {
                        MakeHeaderClickable(control, enumHeader, targetControlId);
                    }
                    else
                    {
                        control.Text = enumHeader;
                    }
                }
            }
        }
        private void UpdateControlsInRow(RepeaterItem item)
        {
            // Members are read by name with DataBinder.Eval. The tri-state member must hold a bool
            // or a null bool, and a null key or setting throws when converted to a string.
            var key = DataBinder.Eval(item.DataItem, KeyDataMember);
            var setting = DataBinder.Eval(item.DataItem, SettingDataMember);
            var triState = (bool?)DataBinder.Eval(item.DataItem, TriStateDataMember);
            var controls = GetControlsInRow(item);

            ((HiddenField)controls[KeyControlId]).Value = key.ToString();
            ((Label)controls[SettingControlId]).Text = setting.ToString();

            // Gives every row its own radio group name, for example "Grp_tri_3" for control ID
            // "tri" and row 3, so only one of the row's three buttons can be checked.
            var radioButtons = controls.Where(c => c.Value is RadioButton);//has all the radio buttons
            foreach (var rad in radioButtons)
            {
                ((RadioButton)rad.Value).GroupName = String.Format("Grp_{0}_{1}", this.ID, item.ItemIndex);//need to make unique for this group
            }

            // true selects Set, false selects Clear, and null selects Leave.
            var setControl = triState.HasValue && triState.Value 
                ? SetControlId 
                : triState.HasValue && !triState.Value 
                    ? UnSetControlId 
                    : LeaveControlId;

            ((RadioButton)controls[setControl]).Checked = true;
        }
        /// <summary>
        /// The first checked radio decides the value: Set gives true, Clear gives false, and Leave
        /// or no checked radio gives null.
        /// </summary>
        private TriStateSetting GetTriStateSettingFromRow(RepeaterItem item)
        {
            var controls = GetControlsInRow(item);
            var key = ((HiddenField)controls[KeyControlId]).Value;

            bool? triState = null;
            var radioButtons = controls.Where(c => c.Value is RadioButton);//has all the radio buttons
            foreach (var rad in radioButtons)
            {
                if (((RadioButton)rad.Value).Checked)
                {
                    if (rad.Key == SetControlId)
                    {
                        triState = true;
                        break;
                    }
                    if (rad.Key == UnSetControlId)
                    {
                        triState = false;
                        break;
                    }
                    break;
                }
            }

            return new TriStateSetting(key, triState);
        }

        private void MakeHeaderClickable(Label control, string headerText, string targetControlId)
        {   
            // The click calls the client-side SelectAll with the label's client ID and the target
            // radio control ID, and the cursor styles mark the label as clickable.
            control.Attributes.Add("onClick", String.Format("javascript:SelectAll('{0}', '{1}', event);", control.ClientID, targetControlId));
            control.Style.Add(HtmlTextWriterStyle.Cursor, "hand");
            control.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
        }
    }
}
