// Stand-in for Telerik.Web.UI.GridColumnCollection (Telerik UI for ASP.NET AJAX): the columns of a grid table.
using System.Collections.ObjectModel;
using System.Linq;

namespace Telerik.Web.UI
{
    public class GridColumnCollection : Collection<GridColumn>
    {
        private readonly GridTableView owner;

        public GridColumnCollection(GridTableView owner)
        {
            this.owner = owner;
        }

        public GridColumn FindByUniqueName(string uniqueName)
        {
            GridColumn column = FindByUniqueNameSafe(uniqueName);
            if (column == null)
            {
                throw new GridException("Cannot find a column with UniqueName '" + uniqueName + "'");
            }
            return column;
        }

        public GridColumn FindByUniqueNameSafe(string uniqueName)
        {
            return this.FirstOrDefault(c => c.UniqueName == uniqueName);
        }

        public GridColumn FindByDataField(string dataField)
        {
            return this.OfType<GridBoundColumn>().FirstOrDefault(c => c.DataField == dataField);
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            item.Owner = owner;
            base.InsertItem(index, item);
        }
    }
}
