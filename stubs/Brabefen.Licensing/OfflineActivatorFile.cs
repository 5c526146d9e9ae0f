// Stand-in for the licence vendor's SDK: offline activation. From an activation request it makes the text
// the customer sends to the vendor (RequestString: the request as XML, Base64). From the vendor's answer,
// <OfflineActivation><Response>Base64 licence XML</Response><Signature>Base64</Signature></OfflineActivation>,
// it reads the licence, refusing any answer not signed with the licence server's key.
using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Brabefen.Licensing.LicenseServer.Service;

namespace Brabefen.Licensing
{
    public class OfflineActivatorFile
    {
        public OfflineActivatorFile(LicenseInfoRequest request)
        {
            RequestString = Convert.ToBase64String(Encoding.UTF8.GetBytes(LicenseSignature.ToXml(request)));
        }

        public OfflineActivatorFile(string activationData, string publicKeyXml)
        {
            string xml, signature;
            try
            {
                XElement root = XElement.Parse(activationData ?? "");
                xml = Encoding.UTF8.GetString(Convert.FromBase64String((string)root.Element("Response") ?? ""));
                signature = (string)root.Element("Signature");
            }
            catch (Exception e) when (e is XmlException || e is FormatException)
            {
                throw new InvalidLicenseException("The offline activation data cannot be read: " + e.Message);
            }
            ResponseContent = LicenseSignature.ReadSigned(xml, signature, publicKeyXml);
        }

        public string RequestString { get; private set; }

        public LicenseInfoResponse ResponseContent { get; private set; }
    }
}
