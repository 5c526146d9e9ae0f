// Stand-in for Telerik.Web.UI.GridClientSettings (Telerik UI for ASP.NET AJAX): the client-side settings of a grid (scrolling, selection, client events), written out as data attributes.
using System.ComponentModel;
using System.Web.UI;

namespace Telerik.Web.UI
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridClientSettings
    {
        private readonly GridScrollingSettings scrolling = new GridScrollingSettings();
        private readonly GridSelectingSettings selecting = new GridSelectingSettings();
        private readonly GridClientEvents clientEvents = new GridClientEvents();
        private readonly GridResizingSettings resizing = new GridResizingSettings();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridScrollingSettings Scrolling { get { return scrolling; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridSelectingSettings Selecting { get { return selecting; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridClientEvents ClientEvents { get { return clientEvents; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridResizingSettings Resizing { get { return resizing; } }
        public bool EnableRowHoverStyle { get; set; }
        public bool EnablePostBackOnRowClick { get; set; }
        public bool AllowColumnsReorder { get; set; }
        public bool ReorderColumnsOnClient { get; set; }
        public bool AllowKeyboardNavigation { get; set; }
    }
}
