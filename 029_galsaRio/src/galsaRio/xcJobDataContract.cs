/*
 * Carries one job's e-mail, file, schedule, report, distribution and identifier settings as a data
 * contract that the DataContractSerializer can write and read by member name. The same object can
 * also be filled from an XML node through DeserializeFromXML. That method reads each value by a
 * literal element name through the CoreCommon.GetDM helpers, choosing the helper that matches the
 * member's type. The class holds no logic beyond this mapping, so what each field means is left to
 * the code that uses it.
 */
using System;
using System.Web;

// Utilities - Common Objects

namespace galsaRio
{
    namespace Logic
    {
        // ** Serilization objects
        /// <summary>
        /// Job
        /// </summary>
        [System.SerializableAttribute()]
        [System.Runtime.Serialization.DataContractAttribute()]
        public class xcJobDataContract : galsaRio.Logic.XMLDeserializable
        {
            /// <summary>
            /// A member marked with DataMemberAttribute and no explicit Name is serialized under
            /// its own member name. Renaming one therefore changes its element name and stops
            /// matching the literal key in DeserializeFromXML, unless both are changed together.
            /// </summary>
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sEmailFrom;
            /// <summary>
            /// SiteId is the only auto-property in the contract. The serializer reads and writes it
            /// through its public getter and setter, and DeserializeFromXML fills it with a Guid
            /// from GetDMGuid.
            /// </summary>
            [System.Runtime.Serialization.DataMemberAttribute()]
            public System.Guid SiteId
            {
                get;
                set;
            }
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string smtpName;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sCompleteFileName;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sStatus;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sUser;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string schedulerUser;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string Chruken;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sOtherUser;
            /// <summary>
            /// Raw byte content travels with the data contract, but DeserializeFromXML does not
            /// assign it, so after that method it keeps whatever value the object already held.
            /// </summary>
            [System.Runtime.Serialization.DataMemberAttribute()]
            public byte[] bytes;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public int nScheduledJobId;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sFarmGuid;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sJobType;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sJobCode;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sScheduleJobText;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sParmXml;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public bool Recurring;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sJobScopeXml;
            /// <summary>
            /// The schedule dates are non-nullable DateTime fields, so on an instance that was
            /// never filled they hold DateTime.MinValue rather than null.
            /// </summary>
            [System.Runtime.Serialization.DataMemberAttribute()]
            public DateTime dtSchedStart;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public DateTime dtSchedEnd;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public DateTime dtNextRun;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public bool Active;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public int nUserId;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public int nInterval;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sIntervalType;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sJobName;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public bool bIncludeStamp;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sScheduleStatus;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sOutputFileName;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sReportFormat;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sReportJobToScope;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sEmailTo;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sEmailSubjectLine;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string sEmailMessageText;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public DateTime dtLastGoodRun;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string TaskID;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public bool IsOldFormat;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public int parentJobId;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public bool distToAdmins;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public bool distToSiteAdmins;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public bool runByHierarchy;
            [System.Runtime.Serialization.DataMemberAttribute()]
            public bool bUseListVersioning;

            [System.Runtime.Serialization.DataMemberAttribute()]
            public string CultureName;

            [System.Runtime.Serialization.DataMemberAttribute()]
            public bool IsFromScheduler;

            /// <summary>
            /// An object array can hold items of any runtime type. Under the
            /// DataContractSerializer, element types beyond primitives and strings generally have
            /// to be known to the serializer before they can round-trip.
            /// </summary>
            [System.Runtime.Serialization.DataMemberAttribute()]
            public object[] DatasetMethodParams;

            [System.Runtime.Serialization.DataMemberAttribute()]
            public bool IsPartialJob;

            [System.Runtime.Serialization.DataMemberAttribute()]
            public bool IsSandboxJob;

            [System.Runtime.Serialization.DataMemberAttribute()]
            public string Distribution;


            /// <summary>
            /// Overwrites the members it names in a fixed order, one helper call per member, and
            /// passes the same doc node to every call, so each lookup is relative to that node. It
            /// does not assign schedulerUser, Chruken, sOtherUser, bytes, IsPartialJob,
            /// IsSandboxJob or Distribution, so an instance that is reused keeps their earlier
            /// values.
            /// </summary>
            public void DeserializeFromXML(System.Xml.XmlNode doc)
            {
                // Each key string is spelled exactly as the member it fills, so adding a member
                // means adding a line here with the same name and the helper for its type.
                this.sEmailFrom = CoreCommon.GetDMString(doc, "sEmailFrom");
                this.sCompleteFileName = CoreCommon.GetDMString(doc, "sCompleteFileName");
                this.sStatus = CoreCommon.GetDMString(doc, "sStatus");
                this.sUser = CoreCommon.GetDMString(doc, "sUser");
                this.smtpName = CoreCommon.GetDMString(doc, "smtpName");
                // Integer members go through GetDMInt into plain int fields, so whatever that
                // helper returns for an absent or unreadable element is what nScheduledJobId,
                // nUserId, nInterval and parentJobId receive.
                this.nScheduledJobId = CoreCommon.GetDMInt(doc, "nScheduledJobId");
                this.sFarmGuid = CoreCommon.GetDMString(doc, "sFarmGuid");
                // SiteId is assigned through its property setter, while every other member read
                // here is a field.
                this.SiteId = CoreCommon.GetDMGuid(doc, "SiteId");
                this.sJobType = CoreCommon.GetDMString(doc, "sJobType");
                this.sJobCode = CoreCommon.GetDMString(doc, "sJobCode");
                this.sScheduleJobText = CoreCommon.GetDMString(doc, "sScheduleJobText");
                // sParmXml is stored as a string, so any XML inside it stays unparsed here and is
                // left for later code to read. The same holds for sJobScopeXml.
                this.sParmXml = CoreCommon.GetDMString(doc, "sParmXml");
                this.Recurring = CoreCommon.GetDMBool(doc, "Recurring");
                this.sJobScopeXml = CoreCommon.GetDMString(doc, "sJobScopeXml");
                // Dates come back from GetDMDate as DateTime values and are assigned straight into
                // the non-nullable date members.
                this.dtSchedStart = CoreCommon.GetDMDate(doc, "dtSchedStart");
                this.dtSchedEnd = CoreCommon.GetDMDate(doc, "dtSchedEnd");
                this.dtNextRun = CoreCommon.GetDMDate(doc, "dtNextRun");
                this.Active = CoreCommon.GetDMBool(doc, "Active");
                this.nUserId = CoreCommon.GetDMInt(doc, "nUserId");
                this.nInterval = CoreCommon.GetDMInt(doc, "nInterval");
                this.sIntervalType = CoreCommon.GetDMString(doc, "sIntervalType");
                this.sJobName = CoreCommon.GetDMString(doc, "sJobName");
                this.bIncludeStamp = CoreCommon.GetDMBool(doc, "bIncludeStamp");
                this.sScheduleStatus = CoreCommon.GetDMString(doc, "sScheduleStatus");
                this.sOutputFileName = CoreCommon.GetDMString(doc, "sOutputFileName");
                this.sReportFormat = CoreCommon.GetDMString(doc, "sReportFormat");
                this.sReportJobToScope = CoreCommon.GetDMString(doc, "sReportJobToScope");
                this.sEmailTo = CoreCommon.GetDMString(doc, "sEmailTo");
                this.sEmailSubjectLine = CoreCommon.GetDMString(doc, "sEmailSubjectLine");
                this.sEmailMessageText = CoreCommon.GetDMString(doc, "sEmailMessageText");
                this.dtLastGoodRun = CoreCommon.GetDMDate(doc, "dtLastGoodRun");
                this.TaskID = CoreCommon.GetDMString(doc, "TaskID");
                this.IsOldFormat = CoreCommon.GetDMBool(doc, "IsOldFormat");
                this.parentJobId = CoreCommon.GetDMInt(doc, "parentJobId");
                this.distToAdmins = CoreCommon.GetDMBool(doc, "distToAdmins");
                this.distToSiteAdmins = CoreCommon.GetDMBool(doc, "distToSiteAdmins");
                this.runByHierarchy = CoreCommon.GetDMBool(doc, "runByHierarchy");
                this.bUseListVersioning = CoreCommon.GetDMBool(doc, "bUseListVersioning");
                this.CultureName = CoreCommon.GetDMString(doc, "CultureName");
                this.IsFromScheduler = CoreCommon.GetDMBool(doc, "IsFromScheduler");
                // The parameter array is read last, with GetDMObjects. Its element types depend
                // entirely on that helper, since the target member is typed only as object[].
                this.DatasetMethodParams = CoreCommon.GetDMObjects(doc, "DatasetMethodParams");
            }
        }
    }
}
