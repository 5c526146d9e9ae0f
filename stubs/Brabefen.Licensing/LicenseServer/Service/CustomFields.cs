// Stand-in for the licence vendor's SDK: the custom fields attached to a licence.
using System;
using System.Collections.Generic;

namespace Brabefen.Licensing.LicenseServer.Service
{
    [Serializable]
    public class CustomFields
    {
        public CustomFields()
        {
            Fields = new List<CustomField>();
        }

        public List<CustomField> Fields { get; set; }
    }
}
