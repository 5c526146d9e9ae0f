/*
 * Plain holders used when duplicating permissions: a theme and name pair, a serializable action
 * payload bundling a source permissions table with its list and group names and parameters, and
 * one permission error record.
 */
using System;
using System.Data;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Belvovan.SPAccessCore;
using System.Xml.Serialization;
using galsaRio.Logic;

namespace galsaRio.Logic
{
    public class PTFarm
    {
        public string sTheme;
        public string sName;
    }

    [Serializable]
    public class DupSitePermissionData : galsaRio.Logic.ActionDataHolder
    {
        public DataTable sourcePermissionsDT;
        public PermDTListsAndGroups pdlg;
        public DupOrRestorePermParameters dpp;
    }

    /// <summary>
    /// To keep track of permission error
    /// </summary>
    public class PermissionError
    {
        public string sErrorMessage;
        public string sErrorStack;
        public bool bPermissionProcessed;
    }
}
