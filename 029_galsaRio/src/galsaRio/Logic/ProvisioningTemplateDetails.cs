/*
 * Declares two serializable holders whose XmlType attributes fix the XML type names XmlSerializer
 * uses. ProvisioningResults keeps success and error as strings.
 */
using System;
using System.Xml.Serialization;

namespace galsaRio.Logic
{
    [Serializable]
    [XmlType("ProvisioningTemplateDetails")]
    public class ProvisioningTemplateDetails
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }

    [Serializable]
    [XmlType("ProvisioningResults")]
    public class ProvisioningResults
    {
        public string success { get; set; }
        public string error { get; set; }
    }
}
