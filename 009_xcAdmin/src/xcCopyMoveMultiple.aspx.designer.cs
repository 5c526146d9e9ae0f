using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Belvovan.Lib;

namespace xcAdmin
{
    public partial class xcMoveList
    {
        protected UpdatePanel UpdatePanel1;
        protected RadAjaxManager RadAjaxManager1;
        protected HiddenField hdType;
        protected HiddenField hdGuid;
        protected HiddenField hdCacheID;
        protected HiddenField hdDestinationBelvovanURL;
        protected HiddenField hdDestFarmID;
        protected HiddenField hdOvrwrtDest;
        protected HiddenField hdDestSiteURL;
        protected HiddenField hdDestBackup;
        protected HiddenField hdDestLoc;
        protected HiddenField hdRelativeDest;
        protected HiddenField hdDesGuid;
        protected HiddenField hdSecurity;
        protected HiddenField hdDestinationUser;
        protected HiddenField hdDestIsRootWeb;
        protected HiddenField hdDestSiteGuid;
        protected HiddenField hdDestWebGuid;
        protected xcLabel XcLabel6;
        protected Panel Panel1;
        protected xcLabel lblPath;
        protected xcTextBox txtPath;
        protected xcLabel lblDstFrm;
        protected xcLabel XcLabel18;
        protected xcDropDownList ddFarmsDes;
        protected xcLabel XcLabel19;
        protected xcTextBox txtDESTURL;
        protected xcLabel XcLabel1;
        protected xcButton xcBrowseDes;
        protected xcLabel lblURLDes;
        protected PlaceHolder phDestinationUrls;
        protected xcListBox lbDestinationUrls;
        protected PlaceHolder phBackup;
        protected xcLabel XcLabel5;
        protected xcDelayedDelete DelayedDeleteUC;
        protected xcLabel lblAdvancedSettings1;
        protected xcCheckBox chkCompress;
        protected xcCheckBox chkExcludeDepend;
        protected xcCheckBox IncludeWorkflowsCheckBox;
        protected xcLabel lblVersion;
        protected xcDropDownList ddlVersions;
        protected UserCredential userCredUC;
        protected PlaceHolder phBrowseSettings;
        protected xcLabel XcLabel4;
        protected PlaceHolder phSecurity;
        protected xcLabel XcLabel8;
        protected xcLabel lblSecuritySett;
        protected PlaceHolder phOverwrite;
        protected xcLabel XcLabel2;
        protected xcLabel lblDestinationOverwrite;
        protected xcLabel XcLabel3;
        protected xcLabel lblDestinationBackup;
        protected xcLabel XcLabel7;
        protected xcLabel lblDestinationBackupLoc;
        protected PlaceHolder phDestinationUser;
        protected xcLabel XcLabel14;
        protected xcLabel lblDestinationUser;
    }
}
