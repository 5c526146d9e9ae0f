// Stand-in for Telerik.Reporting.ReportItemBase (Telerik Reporting): the definition of an item of a report layout: its name, parent and child items.

namespace Telerik.Reporting
{
    public abstract class ReportItemBase
    {
        private readonly ReportItemCollection items;

        protected ReportItemBase()
        {
            items = new ReportItemCollection(this);
        }

        public string Name { get; set; }
        public ReportItemBase Parent { get; internal set; }
        public ReportItemCollection Items { get { return items; } }
        public bool Visible { get; set; } = true;

        /// <summary>The report this item belongs to (a report is its own).</summary>
        public Report Report
        {
            get
            {
                for (ReportItemBase item = this; item != null; item = item.Parent)
                {
                    if (item is Report) return (Report)item;
                }
                return null;
            }
        }
    }
}
