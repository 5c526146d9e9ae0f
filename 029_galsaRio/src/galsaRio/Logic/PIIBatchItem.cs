/*
 * Describes one file or item sent in a PII batch: where it lives (GUIDs as strings, list item id
 * and number, URL), who created and last changed it, its submission and job status with a reason,
 * and optional extracted text or file bytes.
 */
using System;

namespace galsaRio.Logic
{
    [Serializable]
    public class PIIBatchItem
    {
        public string farmguid;
        public string siteguid;
        public string webguid;
        public string listguid;
        public Guid listitemID;
        public string SubmissionId;
        public string DocSubmissionId;
        public string DocId;
        public string filename;
        public int listItemNo;
        public string URL;
        public int isAttachment;
        public string CreatedBy;
		public string LastModifiedBy;
		public DateTime TimeLastModified;
        public string submitStatus;
        public string jobStatus;
        public string Reason;
        public int nextSubItemNo;
        public string txtData;
        public bool ReSubmittedItem;
        public byte[] UploadFileBytes;
    }
}
