/*
 * Defines a SOAP header type that carries one string value in web service message headers.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace xcAdmin
{
    public class xcSoapHeader : System.Web.Services.Protocols.SoapHeader
    {
        /// <summary>
        /// This is serialized into the SOAP header because it is a public field.
        /// </summary>
        public string xcHdrKy; // public variable of this type
    }
}
