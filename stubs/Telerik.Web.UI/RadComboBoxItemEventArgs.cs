// Stand-in for Telerik.Web.UI.RadComboBoxItemEventArgs (Telerik UI for ASP.NET AJAX): a combo box item that was just created or bound.
using System;

namespace Telerik.Web.UI
{
    public class RadComboBoxItemEventArgs : EventArgs
    {
        public RadComboBoxItemEventArgs(RadComboBoxItem item)
        {
            Item = item;
        }

        public RadComboBoxItem Item { get; private set; }
    }
}
