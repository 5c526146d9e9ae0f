/*
 * Identifies one PII scan by name, date and submission id, restored from XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Belvovan.Core.Logic;

namespace galsaRio.Logic
{
    [Serializable]
    public class PIIDetailedData : ActionDataHolder,IValidatedModel
    {
        public string ScanName { get; set; }
        public string ScanDate { get; set; }
        public String SubmissionID { get; set; }

        /// <summary>
        /// Always returns an empty list, so this model always passes validation.
        /// </summary>
        public List<String> Validate()
        {
            return new List<string>();
        }

        /// <summary>
        /// Restores the common action values first, then the three scan values as text.
        /// </summary>
        public override void DeserializeFromXML(XmlNode doc)
        {
            base.DeserializeFromXML(doc);
            ScanName = CoreCommon.GetDMString(doc, "ScanName");
            ScanDate = CoreCommon.GetDMString(doc, "ScanDate");
            SubmissionID = CoreCommon.GetDMString(doc, "SubmissionID");
        }
    }
}
