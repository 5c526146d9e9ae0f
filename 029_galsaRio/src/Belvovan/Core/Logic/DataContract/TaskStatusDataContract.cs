/*
 * Serializable status message for a task: its identifier as text, its status text, a site Guid and
 * whether that status is final.
 */
using System;
using System.Runtime.Serialization;

namespace Belvovan.Core.Logic.DataContract
{
    [DataContract]
    public class TaskStatusDataContract : CPDataContract
    {
        [DataMember]
        public string TaskId { get; set; }
        [DataMember]
        public bool IsFinal { get; set; }
        [DataMember]
        public string Status { get; set; }
        [DataMember]
        public Guid SiteId { get; set; }
    }
}
