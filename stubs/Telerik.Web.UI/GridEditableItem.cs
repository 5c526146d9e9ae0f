// Stand-in for Telerik.Web.UI.GridEditableItem (Telerik UI for ASP.NET AJAX): a grid row whose cells are reached
// by column name and whose edit controls give back their values.
using System.Collections;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public abstract class GridEditableItem : GridItem
    {
        protected GridEditableItem(GridTableView ownerTableView, int itemIndex, GridItemType itemType)
            : base(ownerTableView, itemIndex, itemType)
        {
        }

        public GridEditManager EditManager
        {
            get { return new GridEditManager(this); }
        }

        /// <summary>The row's key value for a name listed in DataKeyNames.</summary>
        public object GetDataKeyValue(string keyName)
        {
            if (OwnerTableView == null || ItemIndex < 0 || ItemIndex >= OwnerTableView.DataKeyValues.Count)
            {
                return null;
            }
            return OwnerTableView.DataKeyValues[ItemIndex][keyName];
        }

        /// <summary>Puts the values of the row's bound-column cells into the table, keyed by data field.</summary>
        public void ExtractValues(IDictionary newValues)
        {
            foreach (GridColumn column in OwnerTableView.RenderColumns)
            {
                GridBoundColumn bound = column as GridBoundColumn;
                if (bound != null && !string.IsNullOrEmpty(bound.DataField))
                {
                    TableCell cell = GetNamedCell(bound.UniqueName);
                    TextBox box = cell.Controls.Count > 0 ? cell.Controls[0] as TextBox : null;
                    newValues[bound.DataField] = box != null ? box.Text : System.Web.HttpUtility.HtmlDecode(cell.Text);
                }
            }
        }
    }
}
