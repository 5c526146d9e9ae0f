// Stand-in for Telerik.Web.UI.ExportInfrastructure.ExportStructure (Telerik UI for ASP.NET AJAX): the cell model of a grid's binary Excel export: a list of tables.
using System.Collections.Generic;

namespace Telerik.Web.UI.ExportInfrastructure
{
    public class ExportStructure
    {
        private readonly List<Table> tables = new List<Table>();

        public List<Table> Tables { get { return tables; } }
    }
}
