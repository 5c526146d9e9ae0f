/*
 * Plain holders for report query settings: an advanced-panel flag, a named set with command text,
 * a method and parallel parameter name and value lists, and a single name and value pair.
 */
using System.Collections.Generic;

namespace Belvovan.Core.Logic.Scheduling
{
    public class xcReportPanelInfo
    {
        public bool hasAdvancedPanel;
    }
    public class xcRequiredSet
    {
        public string setName;
        public string sCommandText;
        public string sMethod;
        public List<string> sQPName = new List<string>();
        public List<string> sQPValue = new List<string>();
    }

    public class xcQParms
    {
        public string sQPName;
        public string sQPValue;
    }
}
