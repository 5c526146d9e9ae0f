// Stand-in for Microsoft.SharePoint.Administration.SPDiagnosticsArea: a named group of logging
// categories.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsArea
    {
        public SPDiagnosticsArea(string name, IEnumerable<SPDiagnosticsCategory> categories)
        {
            Name = name;
            Categories = new SPDiagnosticsCategoryCollection(this, categories ?? new SPDiagnosticsCategory[0]);
        }

        public string Name { get; private set; }
        public SPDiagnosticsCategoryCollection Categories { get; private set; }
    }
}
