// Stand-in for Telerik.Web.UI.GridTemplateColumn (Telerik UI for ASP.NET AJAX): a column whose cells are made
// from templates.
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridTemplateColumn : GridEditableColumn
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(GridItem))]
        public ITemplate ItemTemplate { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(GridItem))]
        public ITemplate EditItemTemplate { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(GridItem))]
        public ITemplate HeaderTemplate { get; set; }

        public string DataField { get; set; }

        public override string ColumnType { get { return "GridTemplateColumn"; } }

        public override void InitializeCell(TableCell cell, int columnIndex, GridItem inItem)
        {
            if (inItem is GridHeaderItem && HeaderTemplate != null)
            {
                HeaderTemplate.InstantiateIn(cell);
                return;
            }
            base.InitializeCell(cell, columnIndex, inItem);
            if (inItem is GridDataItem)
            {
                ITemplate template = inItem.IsInEditMode && EditItemTemplate != null ? EditItemTemplate : ItemTemplate;
                if (template != null)
                {
                    template.InstantiateIn(cell);
                }
            }
        }
    }
}
