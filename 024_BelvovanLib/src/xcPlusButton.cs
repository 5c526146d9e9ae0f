using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Belvovan.Lib
{
    /// <summary>
    /// A "+" button that opens and closes the view of the multi-view it belongs to: open shows
    /// the first view and a "-", closed shows no view and a "+".
    /// </summary>
    [ToolboxData("<{0}:xcPlusButton runat=server></{0}:xcPlusButton>")]
    public class xcPlusButton : Button
    {
        private const string OpenText = "-";
        private const string ClosedText = "+";

        public MultiView MultiView { get; set; }

        public xcPlusButton()
        {
            Text = ClosedText;
            CausesValidation = false;
        }

        /// <summary>
        /// Toggles the view: an open view closes, a closed one opens.
        /// </summary>
        public void OpenCloseView(xcPlusButton button, MultiView multiView)
        {
            if (multiView.ActiveViewIndex < 0)
            {
                multiView.ActiveViewIndex = 0;
                button.Text = OpenText;
            }
            else
            {
                multiView.ActiveViewIndex = -1;
                button.Text = ClosedText;
            }
        }

        /// <summary>
        /// Closes the view.
        /// </summary>
        public void Reset(xcPlusButton button, MultiView multiView)
        {
            if (multiView != null)
            {
                multiView.ActiveViewIndex = -1;
            }
            button.Text = ClosedText;
        }

        protected override void OnClick(EventArgs e)
        {
            if (MultiView != null)
            {
                OpenCloseView(this, MultiView);
            }
            base.OnClick(e);
        }
    }
}
