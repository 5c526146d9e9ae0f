/*
 * Lets a user collect people into a list box through a popup. Page_Load registers an AddUsers
 * script that opens the popup with this control's short ID and task guid. The chosen user is read
 * back as serialized XML from xcCache under the ID, '_User' and the task guid. An AJAX request
 * with argument 'ID|...', or a ChromeReload postback whose argument is the ID, then adds the user
 * as a 'Login$$$Email' item, records it in _cpUsers, raises PeoplePickerOnChange and refreshes the
 * panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Belvovan.CommonCore;
using Belvovan.Lib;
using System.Web.UI.WebControls.WebParts;
using galsaRio.Logic;
using Telerik.Web.UI;
using System.Web.UI.WebControls;

namespace xcAdmin.UserControls
{
    /// <summary>
    /// Every raise in this file passes true as the payload, together with the control's ID.
    /// </summary>
    public class PeoplePickerDataChangedEventArgs : EventArgs
    {
        public string ControlId;
        public object value;

        public PeoplePickerDataChangedEventArgs(string id, object val)
        {
            ControlId = id;
            value = val;
        }
    }

    public partial class PeoplePickerUserControl : System.Web.UI.UserControl
    {
        public event PeoplePickerDataChangedEventHandler PeoplePickerOnChange;

        /// <summary>
        /// When ViewState holds nothing, the getter returns a default Guid, so the cache key and
        /// the popup's TaskId can still be built.
        /// </summary>
        public Guid PeoplePickerTaskId
        {
            get
            {
                if (ViewState["PeoplePickerTaskId"] == null)
                    return new Guid();

                return (Guid)ViewState["PeoplePickerTaskId"];
            }

            set
            {
                ViewState["PeoplePickerTaskId"] = value;
            }
        }

        /// <summary>
        /// Only Add and Delete are toggled; the list box itself is not disabled.
        /// </summary>
        public bool EnableControl
        {
            set
            {
                AddButton.Enabled = value;
                DeleteButton.Enabled = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The handler is attached on every request, because event wiring does not carry over
            // between postbacks.
            RadAjaxManager.GetCurrent(Page).AjaxRequest += new RadAjaxControl.AjaxRequestDelegate(RadAjaxManager_AjaxRequest);
            string popupUrl = "PeoplePickerPopUp.aspx";
            // Under CoreCommon.isPureSP, the popup is addressed by an absolute home-farm layouts
            // URL instead of a page-relative name.
            if (CoreCommon.isPureSP)
            {
                popupUrl = (CoreCommon.GetHomeFarmUrl() + CoreCommon.FSLayoutsBelvovan()) + "PeoplePickerPopUp.aspx";
            }
            // The short ID is cut from the button's unique ID. For example,
            // 'ctl00$Main$Picker1$AddButton' becomes 'Picker1', which is sent as ParentId together
            // with the task guid.
            string Scrip = " function AddUsers(button, args)" +
                               "{" +
                                    "var id = button.get_uniqueID();" +
                                    "var currentId = id;" +
                                    "if (id.indexOf('$') > 0)" +
                                    "{" +
                                        "currentId = id.substring(0, id.indexOf('$AddButton'));" +
                                        "currentId = currentId.substring(currentId.lastIndexOf('$') + 1, currentId.length);" +
                                    "}" +
                                    "var url = '@@POPUPURL@@?ParentId=' + currentId + '&TaskId=@@TaskId@@';" +
                                    "var oWnd = radOpenCP(url, 'MyWindow');" +
                                    "oWnd.setSize(300, 150);" +
                                    "oWnd.set_title('Select Users');" +
                                    "oWnd.add_close(OnClientClose);" +
                                    "oWnd.set_behaviors(Telerik.Web.UI.WindowBehaviors.Move);" +
                                    "oWnd.set_modal(true);" +
                                    "oWnd.center(true);" +
                                    "return false;" +
                               "}";

            Scrip = Scrip.Replace("@@POPUPURL@@", popupUrl);
            Scrip = Scrip.Replace("@@TaskId@@", PeoplePickerTaskId.ToString());

            ScriptManager.RegisterStartupScript(this, this.GetType(), "PoPup", Scrip, true);

            if (IsPostBack)
            {
                string eventArgument = Request.Params.Get("__EVENTARGUMENT");
                string eventTarget = Request.Params.Get("__EVENTTARGET");

                // A plain postback with target 'ChromeReload' takes this path. Unlike the AJAX
                // handler, it does not check for an existing item with the same value before
                // adding.
                if (eventArgument == this.ID && eventTarget == "ChromeReload")
                {
                    var value = xcCache.getStoredCacheObject(this.ID + "_User" + PeoplePickerTaskId, true);
                    if (value != null)
                    {
                        CPUserEntity user = CoreCommon.DeserializeXMLToObject<CPUserEntity>(value.ToString());
                        if (user != null)
                        {
                            UsersListBox.Items.Add(new RadListBoxItem(user.DisplayName, user.Login + "$$$" + user.Email));
                            cpUsers = user;
                        }

                        Session.Remove(eventArgument + "_User");

                        OnPeoplePickerOnChange(this.ID, true);
                        UpdateView1.Update();
                    }
                }
            }
        }

        protected void RadAjaxManager_AjaxRequest(object sender, Telerik.Web.UI.AjaxRequestEventArgs e)
        {
            // Only the first '|'-separated part has to equal this.ID, so 'Picker1|anything'
            // matches and the rest is ignored.
            string[] elements = e.Argument.Split('|');
            if (!string.IsNullOrEmpty(e.Argument) && this.ID == elements[0])
            {
                var value = xcCache.getStoredCacheObject(elements[0] + "_User" + PeoplePickerTaskId, true);
                // When nothing is cached, the handler returns without adding an item or raising
                // the event.
                if (value == null) return;
                CPUserEntity user = CoreCommon.DeserializeXMLToObject<CPUserEntity>(value.ToString());
                if (user != null)
                {
                    // skip a user who is already in the list
                    if (UsersListBox.Items != null && UsersListBox.Items.Count > 0)
                    {
                        // Any user whose "Login$$$Email" equals an existing item's value
                        // counts as a duplicate, and the change event is then
                        // not raised.
                        var existUser = UsersListBox.Items.FirstOrDefault(i => i.Value == user.Login + "$$$" + user.Email);                        
                        if (existUser != null) return;                        
                    }
                    UsersListBox.Items.Add(new RadListBoxItem(user.DisplayName, user.Login + "$$$" + user.Email));
                    cpUsers = user;                    
                }                

                Session.Remove(elements[0] + "_User");

                OnPeoplePickerOnChange(this.ID, true);
                UpdateView1.Update();
            }
        }

        /// <summary>
        /// Removes the selected items from the list box only. _cpUsers keeps them, and no change
        /// event is raised.
        /// </summary>
        protected void DeleteButton_Click(object sender, EventArgs e)
        {
             
            foreach (RadListBoxItem item in UsersListBox.SelectedItems)
            {
                UsersListBox.Items.Remove(item);
            }
        }

        /// <summary>
        /// Starts empty on every request, since it is a field initializer and is not stored in
        /// ViewState. Entries arrive only through the cpUsers setter.
        /// </summary>
        private List<CPUserEntity> _cpUsers = new List<CPUserEntity>();

        /// <summary>
        /// Write-only. A user whose Login is already present is ignored; for example, assigning two
        /// entities with the same Login keeps only the first.
        /// </summary>
        public CPUserEntity cpUsers
        {
            set
            {
                var show = _cpUsers.Find(i => i.Login == value.Login);

                if (show == null) { _cpUsers.Add(value); }
            }
        }

        /// <summary>
        /// The getter maps each item's display text to its 'Login$$$Email' value, and
        /// Dictionary.Add throws if two items share the same text. The setter appends without
        /// clearing, so replacing the list needs ClearUsers first.
        /// </summary>
        public Dictionary<string, string> PickerUsers
        {
            get
            {
                Dictionary<string, string> UsersList = new Dictionary<string, string>();
                foreach (RadListBoxItem item in UsersListBox.Items)
                {
                    UsersList.Add(item.Text, item.Value);
                }
                return UsersList;
            }
            set
            {
                foreach (var item in value)
                {
                    UsersListBox.Items.Add(new RadListBoxItem(item.Key, item.Value));
                }
            }
        }

        /// <summary>
        /// Clears the list box without touching _cpUsers and without raising the change event.
        /// </summary>
        public void ClearUsers()
        {
            if (UsersListBox.Items != null && UsersListBox.Items.Count > 0)
            {
                UsersListBox.Items.Clear();
            }
        }

        /// <summary>
        /// The event is raised with a null sender, so subscribers have to tell pickers apart by
        /// ControlId.
        /// </summary>
        protected void OnPeoplePickerOnChange(string ControlId, Object value)
        {
            if (PeoplePickerOnChange != null)
            {
                PeoplePickerOnChange(null, new PeoplePickerDataChangedEventArgs(ControlId, value));
            }
        }
    }
}
