// Stand-in for the licence vendor's SDK: the named options of a licence.
using System.Collections.Generic;

namespace Brabefen.Licensing.LicenseServer.Service
{
    public class AdvancedOptionFields
    {
        public AdvancedOptionFields()
        {
            Fields = new List<AdvancedOptionField>();
        }

        public List<AdvancedOptionField> Fields { get; set; }
    }
}
