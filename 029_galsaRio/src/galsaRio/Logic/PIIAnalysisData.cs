/*
 * Holds the settings of a PII scan: the chosen and available file formats, resubmission and
 * attachment flags, the scan name and description, profile and user ids, a skipped-item count and
 * a batch list. Validate requires a scan name and a profile id. DeserializeFromXML restores the
 * common action values before the scan's own text and flag values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.Core.Logic;
using Belvovan.CommonCore;
using System.Xml;
using PIIBatchItem = CPCACommon.PIIBatchItem;


namespace galsaRio.Logic
{
    [Serializable]
    public class PIIAnalysisData :ActionDataHolder,IValidatedModel
    {
        public List<string> SelectedFileFormats { get; set; }
        public List<string> AllFileFormats { get; set; }
        public List<string> SelectedFileFormatsText { get; set; }
        public bool bAllowResubmitFiles { get; set; }
        public bool bIncludeAttachments { get; set; }
        public string ScanName { get; set; }
        public string ScanDescription { get; set; }

        public string ProfileId { get; set; }
        public string UserId { get; set; }

        public int skippedItems { get; set; }

        /// <summary>
        /// The alias at the top binds this to CPCACommon.PIIBatchItem, not to the PIIBatchItem
        /// class in galsaRio.Logic.
        /// </summary>
        public List<PIIBatchItem> lstPIIBatch { get; set; }

        public List<String> Validate()
        {
            List<String> errors = new List<string>();

            if (String.IsNullOrEmpty(ScanName))
            {
                errors.Add(xcAdminResources.PIIScanNameMustHaveValue);
            }

            if (String.IsNullOrEmpty(ProfileId))
            {
                // Both checks run, so a model with neither value set returns two messages.
                errors.Add("Profile for Scan is Required");
            }

            return errors;
        }

        public override void DeserializeFromXML(XmlNode doc)
        {
            base.DeserializeFromXML(doc);
            // When the chosen formats include the ALL marker, the list is replaced by the
            // AllFileFormats list object itself. Later changes to either list then show in both.
            if (SelectedFileFormats.Contains(xcAdminResources.ALL))
            {
                SelectedFileFormats = AllFileFormats;
            }

            bAllowResubmitFiles = CoreCommon.GetDMBool(doc, "bAllowResubmitFiles");
            ScanDescription = CoreCommon.GetDMString(doc, "ScanDescription");
            ScanName = CoreCommon.GetDMString(doc, "ScanName");
            ProfileId = CoreCommon.GetDMString(doc, "ProfileId");
            UserId = CoreCommon.GetDMString(doc, "UserId");


        }
    }

}
