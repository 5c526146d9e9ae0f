/*
 * Plain data holders with no behaviour: a record for an analyzed document that ties it to its
 * submission ids and to farm, site, web and list Guids, plus mail server addresses, profile rules
 * with per-severity action text, item details and a permission error outcome.
 */
using System;

namespace CPCACommon
{
    public class PIIDocumentsAnalyzed
    {
      public  Guid cpDocPiiID { get; set; }
      public  Guid cpDocPiiSubmissionId { get; set; }
      public  Guid cpDocPiiReturnId { get; set; }
      public  Guid cpPiiSubmissionId { get; set; }
      public  Guid farmGuid { get; set; }
      public  Guid siteGuid { get; set; }
      public  Guid webGuid { get; set; }
      public  Guid listGuid { get; set; }
      /// <summary>
      /// listItemNo and attachment default to zero when not set, just as unset Guid properties
      /// default to Guid.Empty.
      /// </summary>
      public  int listItemNo { get; set; }
      public  string FileName { get; set; }
      public  int attachment { get; set; }
      public  string Url { get; set; }
      public  string severityLevel { get; set; }

    }
    public class ServerMailAdress
    {
        public string OutboundMailSenderAddress { get; set; }
        public string SmtpAddress { get; set; }
     }
    public class PIIProfileRules
    {
        public Guid cpPiiRuleId { get; set; }
        public string RuleName { get; set; }
        public int CreatedBy { get; set; }
        public string MildLevelActionDetails { get; set; }
        public string ModerateLevelActionDetails { get; set; }
        public string SevereLevelActionDetails { get; set; }
        public string Status { get; set; }
    }
    public class PIIItemDetails
    {
       /// <summary>
       /// Unlike the types above, this class and PermissionError expose public fields rather than
       /// properties; unset strings are null and timeLastModified is DateTime.MinValue until
       /// assigned.
       /// </summary>
       public string createdBy;
       public string modifiedBy;
       public string name;
        public string url;
        public string itemUrl;
        public string fileUrl;
        public string prefixUrl;
       public DateTime timeLastModified;
    }
    public class PermissionError
    {
        public string sErrorMessage;
        public string sErrorStack;
        public bool bPermissionProcessed;
    }
}
