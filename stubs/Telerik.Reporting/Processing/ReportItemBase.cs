// Stand-in for Telerik.Reporting.Processing.ReportItemBase (Telerik Reporting): an item of a report being processed, with the definition it was made from.

namespace Telerik.Reporting.Processing
{
    public abstract class ReportItemBase
    {
        protected ReportItemBase(Telerik.Reporting.ReportItemBase itemDefinition, Report report)
        {
            ItemDefinition = itemDefinition;
            Report = report;
        }

        public Telerik.Reporting.ReportItemBase ItemDefinition { get; private set; }
        public Report Report { get; protected set; }
        public string Name { get { return ItemDefinition == null ? null : ItemDefinition.Name; } }
    }
}
