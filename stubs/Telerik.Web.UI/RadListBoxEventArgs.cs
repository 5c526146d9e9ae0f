// Stand-in for Telerik.Web.UI.RadListBoxEventArgs (Telerik UI for ASP.NET AJAX): the list box items an event is about.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telerik.Web.UI
{
    public class RadListBoxEventArgs : EventArgs
    {
        public RadListBoxEventArgs(IList<RadListBoxItem> items)
        {
            Items = items;
        }

        public IList<RadListBoxItem> Items { get; private set; }
        public RadListBoxItem Item { get { return Items.FirstOrDefault(); } }
    }
}
