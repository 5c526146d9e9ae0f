/*
 * Records a severity change for one PII result: the related ids, the prior and new severity, and
 * who made it.
 */
using System;

namespace galsaRio.Logic
{
    [Serializable]
    public class PIIReclassifyDetails
    {
        public string cpDocPiiReturnId;
        public string cpPiiSubmissionId;
        public string cpDocPiiSubmissionId;
        public string cpDocPiiId;
        public string severityLevel;
        public string priorSeverityLevel;
        public string createdBy;
    }
}
