/*
 * Data contracts that report a task's outcome: one collection with task type, performer, date and
 * info, holding per-item results of URL, path and message.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace galsaRio.Logic
{
    //proxy parameters
    [DataContract()]
    public class ActionResultCollection
    {
        /// <summary>
        /// Only instances built in code get this empty list; DataContractSerializer does not run
        /// constructors, so a received instance has only what the message carries.
        /// </summary>
        public ActionResultCollection()
        {
            Results = new List<ActionResult>();
        }

        [DataMember()]
        public IList<ActionResult> Results { get; set; }
        [DataMember()]
        public string TaskType { get; set; }
        [DataMember()]
        public string PerformedBy { get; set; }
        [DataMember()]
        public DateTime Date { get; set; }
        [DataMember()]
        public string Info { get; set; }
    }

    [DataContract()]
    public class ActionResult
    {
        [DataMember()]
        public string Url { get; set; }
        [DataMember()]
        public string Path { get; set; }
        [DataMember()]
        public string Message { get; set; }
    }
}
