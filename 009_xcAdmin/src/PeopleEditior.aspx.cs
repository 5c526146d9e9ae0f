/*
 * A popup page where a single user or group is picked and handed back to the page that opened it.
 * The TaskId query value is kept in ViewState on every request, and ParentId is kept in ppParentId
 * on first load. AddButton_Click serializes the first picked entity to XML and caches it under a
 * key built from the parent id and the task id. It then runs the client function
 * returnToParentTask with the parent id. Entities without an email are refused with a message.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Belvovan.Lib;
using galsaRio.Logic;
using Belvovan.CommonCore;
using Belvovan.SPAccessCore;
using cpPresenter.Presenter;

namespace xcAdmin
{
    public partial class PeoplePickerPopUp : xcPage
    {
        private string ppParentId
        {
            get
            {
                // Seeds ViewState with an empty string on first read, so the getter never returns
                // null.
                if (ViewState["ppParentId"] == null)
                    ViewState["ppParentId"] = string.Empty;
                return (string)ViewState["ppParentId"];
            }

            set
            {
                ViewState["ppParentId"] = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Read on every request, postbacks included; TaskId must be in the query string, or
            // the ToString call throws.
            ViewState["TaskId"] = Request.QueryString["TaskId"].ToString();
            if (!IsPostBack)
            {
                // Captured only on first load; postbacks read it back from ViewState through
                // ppParentId.
                ppParentId = Request.QueryString["ParentId"].ToString();
                Page.Title = xcAdminResources.PeoplePickerPopUpTitle;
                // pplEditor ("People and Group selection editor") has been used because it's having user groups as well
                this.UsersGroupsPeoplePicker.pplEditor.SetMultiSelect(false);
            }
        }

        protected void AddButton_Click(object sender, EventArgs e)
        {
            try
            {
                CPUserEntity entity = null;
                if (UsersGroupsPeoplePicker.pplEditor.GetCPEntities(true, true).Count > 0)
                {
                    // Only the first entity is used, which matches the single-select mode set in
                    // Page_Load.
                    entity = UsersGroupsPeoplePicker.pplEditor.GetCPEntities(true, true)[0];
                    string TaskId = (string)ViewState["TaskId"];
                    if (!string.IsNullOrEmpty(entity.Email))
                    {
                        // The key joins the parent id, the literal _User and the task id, e.g.
                        // parent "p1" and task "42" give "p1_User42", so both values are needed to
                        // find the entry.
                        xcCache.StoreCacheObject(
                            CoreCommon.SerializeObjectToXML(entity, typeof(CPUserEntity)),
                            ppParentId + "_User" + TaskId,
                            CoreCommon.GetUIChacheExpiration());
                        // The parent id is JavaScript-encoded before it goes inside the quoted
                        // script literal.
                        ScriptManager.RegisterClientScriptBlock(Page, GetType(), "return", "returnToParentTask('" + HttpUtility.JavaScriptStringEncode(ppParentId) + "');", true);
                        updbtns.Update();
                    }
                    else
                        ErrorLabel.Text = string.Format(xcAdminResources.UserHasNoValidEmail, entity.DisplayName);
                }
                else
                    ErrorLabel.Text = xcAdminResources.PleaseSelectAUser;
            }
            catch (Exception ex)
            {
                // Any failure, including one from serialization or the cache, is shown as the
                // exception message instead of propagating.
                ErrorLabel.Text = ex.Message;
            }
        }
    }
}
