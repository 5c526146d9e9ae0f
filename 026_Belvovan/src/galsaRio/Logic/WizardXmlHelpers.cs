/*
 * Reads a named wizard metadata table from an XML file, found through the admin connection's
 * default path, and returns a standalone copy.
 */
using System.Web.UI.WebControls;
using System.Data;
using quaveRex.Logic.CommonProcessing;
namespace galsaRio.Logic
{
    public class WizardXmlHelpers
    {
        private const string xcAdminConn = "xcAdmin";
        public static DataTable GetWizardMetaData(string TableName)
        {
            Belvovan.Lib.WebDataManager dm = CommonC.OpenAdminConnection(xcAdminConn);
            DataSet ds = new DataSet();
            ds.ReadXml(dm.getDefaultPath(TableName));
            // Copy detaches the first table from its DataSet before it is renamed to the requested
            // name; an XML file that yields no tables throws at this point.
            DataTable dst = ds.Tables[0].Copy();
            dst.TableName = TableName;
            dm.CloseAll();
            return dst;
        }
    }
}
