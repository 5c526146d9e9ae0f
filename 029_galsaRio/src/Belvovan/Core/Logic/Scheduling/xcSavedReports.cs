/*
 * xcPopulatedDataSet is a data contract carrying one named DataSet plus too-many-rows and
 * processed-with-errors flags; the other two classes hold scope strings for report settings.
 */
using System.Data;
using System.Runtime.Serialization;

namespace Belvovan.Core.Logic.Scheduling
{
    [DataContract]
    public class xcPopulatedDataSet
    {
        [DataMember]
        public string setName;
        [DataMember]
        public DataSet ds;
        [DataMember]
        public bool bTooManyRows;
        [DataMember]
        public bool bProcessedWithErrors;

    }

    public class xcReportSettingsInfo
    {
        public string setName;
        public string selectScope;
    }

    public class xcReportRBHSettings
    {

        public string toScope;
        public string fromScope;
    }
}
