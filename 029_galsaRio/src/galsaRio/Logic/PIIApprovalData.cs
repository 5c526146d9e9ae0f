/*
 * Carries approval data as strings: an association XML, plus a user name, association XML, format
 * and login names for display.
 */
using System;
using Belvovan.Core.Logic;

namespace galsaRio.Logic
{
    [Serializable]
    public class PIIApprovalData
    {
        public string AssociationXml { get; set; }
        public string DisplayUserName { get; set; }
        public string DisplayAssociationXml { get; set; }
        public string DisplayFormat { get; set; }
        public string DisplayLoginNames { get; set; }
    }
}
