/*
 * Two serializable records made only of public fields. One holds a single distribution entry for a
 * scheduled job: sequence, policy, distribution type, target site, web, list and folder, email
 * settings and farm URL. The other holds one user's or group's rights row for a task.
 * [Serializable] serialization works on fields, so renaming a field changes the serialized form.
 */
using System;

namespace Belvovan.Core.Logic.Scheduling
{
    [Serializable]
    public class xcJobDistributionData
    {
        public int nScheduledJobId;
       
        public int nSequence;
        public int nPolicyId;
        public string sDistType;
        public string sSiteGuid;
        public string sListGuid;
        public string sWebGuid;
        public string sFolderUrl;
        public string sEmailTo;
        public string sEmailSubjectLine;
        public string sEmailMessageText;
        public string sFarmUrl;
    }
    [Serializable]
    public class xcUserRightsMirrorData
    {
        public string sTaskId;
        public string sFarmGuid;
        public string sSiteGuid;
        public string sWebGuid;
        public string sGroup;
        public string sUser;
        public string sUserName;
        public string sGroupADHierarchy;
        public string sNone;
        public string sOther;
        public string sAdministrator;
        public string sContributor;
        public string sEditor;
        public string sReader;
        public string sGuest;
        public string sSiteAdmin;
        public string sWebDesigner;
        public string sGroupId;
        /// <summary>
        /// Unlike the string flags around it, such as sIsExternal, this value is a real bool.
        /// </summary>
        public bool   isGroup;
        public string sIsExternal;
    }    
}
