/*
 * Defines two serializable record types. PIIDocumentsAnalyzed locates one analyzed file by farm,
 * site, web and list Guids plus an item number and URL, with a severity string.
 * PIIQuarantineDocument describes a quarantined file with its location, users, permission list and
 * version count as plain values. Both types carry same-named cpDocPiiID, cpDocPiiSubmissionId and
 * cpPiiSubmissionId Guid properties.
 */
using System;

namespace galsaRio.Logic
{
    [Serializable]
    public class PIIDocumentsAnalyzed
    {
        public Guid cpDocPiiID { get; set; }
        public Guid cpDocPiiSubmissionId { get; set; }
        public Guid cpPiiSubmissionId { get; set; }
        public Guid farmGuid { get; set; }
        public Guid siteGuid { get; set; }
        public Guid webGuid { get; set; }
        public Guid listGuid { get; set; }
        public int listItemNo { get; set; }
        public string FileName { get; set; }
        public bool attachment { get; set; }
        public string Url { get; set; }
        public string severityLevel { get; set; }
    }

    [Serializable]
    public class PIIQuarantineDocument
    {
        public Guid cpPiiQuarantineDocumentId { get; set; }
        public Guid cpDocPiiID { get; set; }
        public Guid cpDocPiiSubmissionId { get; set; }
        public Guid cpPiiSubmissionId { get; set; }
        public string FileName { get; set; }
        public int VersionCount { get; set; }
        public string DocumentLocation { get; set; }
        public string DocumentUrl { get; set; }
        public string CreatedBy { get; set; }
        public string LastModifiedBy { get; set; }
        public string PermissionList { get; set; }
        public string SubmissionName { get; set; }
    }
}
