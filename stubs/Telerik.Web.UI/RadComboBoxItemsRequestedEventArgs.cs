// Stand-in for Telerik.Web.UI.RadComboBoxItemsRequestedEventArgs (Telerik UI for ASP.NET AJAX): a combo box's request for the items matching typed text.
using System;

namespace Telerik.Web.UI
{
    public class RadComboBoxItemsRequestedEventArgs : EventArgs
    {
        public RadComboBoxItemsRequestedEventArgs(string text, int numberOfItems)
        {
            Text = text;
            NumberOfItems = numberOfItems;
        }

        public string Text { get; private set; }
        public int NumberOfItems { get; private set; }
        public string Message { get; set; }
        public bool EndOfItems { get; set; }
        public object Context { get; set; }
    }
}
