// Stand-in for Telerik.Web.UI.GridEditFormSettings (Telerik UI for ASP.NET AJAX): how a grid table's edit form looks.
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class GridEditFormSettings
    {
        public string CaptionDataField { get; set; }
        public string CaptionFormatString { get; set; }
        public string InsertCaption { get; set; }
        public int ColumnNumber { get; set; } = 1;
        public GridEditFormType EditFormType { get; set; }
        public string UserControlName { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(GridEditFormItem))]
        public ITemplate FormTemplate { get; set; }
    }
}
