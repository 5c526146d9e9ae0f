// Stand-in for Microsoft.SharePoint.WebControls.PersonalActions: the user's personal menu, with its sign-in-as-another-user
// and sign-out items, rendered as a list of links.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class PersonalActions : Control
    {
        protected override void CreateChildControls()
        {
            Controls.Add(new MenuItemTemplate { ID = "ID_LoginAsDifferentUser", Text = "Sign in as Different User", ClientOnClickNavigateUrl = "/_layouts/closeConnection.aspx?loginasanotheruser=true" });
            Controls.Add(new MenuItemTemplate { ID = "ID_LoginAsDifferentUser2", Text = "Sign in as Different User", ClientOnClickNavigateUrl = "/_layouts/closeConnection.aspx?loginasanotheruser=true" });
            Controls.Add(new MenuItemTemplate { ID = "ID_logout", Text = "Sign Out", ClientOnClickNavigateUrl = "/_layouts/SignOut.aspx" });
        }

        /// <summary>The menu item with the id, or null.</summary>
        public MenuItemTemplate GetMenuItem(string id)
        {
            EnsureChildControls();
            foreach (Control c in Controls)
                if (c.ID == id)
                    return c as MenuItemTemplate;
            return null;
        }
    }
}
