/*
 * A plain property bag with no logic of its own; the two bools stay false and the strings and list
 * stay null unless the body sets them.
 */
using System.Collections.Generic;

using galsaRio.Logic;

namespace Belvovan.CommonCore.DataContracts.REST
{
    /// <summary>
    /// Body of api/Scheduling/ProcessPermissionsTable: the arguments of
    /// IScheduling.ProcessPermissionsTable but the token.
    /// </summary>
    public class RESTPermTableWrapper
    {
        public string guid { get; set; }
        public string RootType { get; set; }
        public string SessionId { get; set; }
        public string sCurrentUser { get; set; }
        public List<PTTreeNode> selection { get; set; }
        public string TaskID { get; set; }
        public string sUsers { get; set; }
        public bool IncludeSPGroups { get; set; }
        public bool IncludeADGroups { get; set; }
    }
}
