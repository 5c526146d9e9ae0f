// Stand-in for the licence vendor's SDK: the licence server signs what it issues with its private RSA key;
// the product ships the public key. This checks such a signature (RSA, SHA-256) and reads and writes the
// licence XML. Only the licence server could make a signature that passes.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Brabefen.Licensing.LicenseServer.Service;

namespace Brabefen.Licensing
{
    internal static class LicenseSignature
    {
        public static bool Verify(string xml, string signature, string publicKeyXml)
        {
            if (string.IsNullOrEmpty(xml) || string.IsNullOrEmpty(signature) || string.IsNullOrEmpty(publicKeyXml))
                return false;
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(publicKeyXml);
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(xml), "SHA256", Convert.FromBase64String(signature));
                }
            }
            catch (FormatException)
            {
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        public static string ToXml<T>(T value)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, value);
            return writer.ToString();
        }

        public static T FromXml<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        public static LicenseInfoResponse ReadSigned(string xml, string signature, string publicKeyXml)
        {
            if (!Verify(xml, signature, publicKeyXml))
                throw new InvalidLicenseException("The licence data is not signed by the licence server.");
            LicenseInfoResponse response = FromXml<LicenseInfoResponse>(xml);
            response.SignedXml = xml;
            response.Signature = signature;
            return response;
        }
    }
}
