<%@ Page Language="C#" Inherits="xcAdmin.xcMove" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="UserCredential" Src="~/UserCredential.ascx" %>
<%@ Register TagPrefix="uc" TagName="xcDelayedDelete" Src="~/xcDelayedDelete.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<asp:HiddenField ID="hdType" runat="server" />
<asp:HiddenField ID="hdGuid" runat="server" />
<asp:HiddenField ID="hdOverwrite" runat="server" />
<asp:HiddenField ID="hdSecurity" runat="server" />
<asp:HiddenField ID="hdShowQuickLunch" runat="server" />
<asp:HiddenField ID="hdDisplayTopLinkBar" runat="server" />
<asp:HiddenField ID="hdUseParentTopLinkBar" runat="server" />
<asp:HiddenField ID="hdBackup" runat="server" />
<asp:HiddenField ID="hdBackupLocation" runat="server" />
<asp:HiddenField ID="hdDestinationUserName" runat="server" />
<asp:HiddenField ID="hdDestinationSiteURL" runat="server" />
<asp:HiddenField ID="hdDestinationBelvovanURL" runat="server" />
<asp:HiddenField ID="hdSPDestinationUser" runat="server" />
<asp:HiddenField ID="hdCacheID" runat="server" />
<asp:HiddenField ID="hddesFarmID" runat="server" />
<asp:HiddenField ID="hdDesTitle" runat="server" />
<asp:HiddenField ID="hdSiteTemplate" runat="server" />
<asp:HiddenField ID="hdContentDB" runat="server" />
<asp:PlaceHolder ID="phContent" runat="server" />
<xc:xcLabel ID="XcLabel6" runat="server" />
<xc:xcRadioButton ID="rbAll" runat="server" />
<xc:xcRadioButton ID="rbContent" runat="server" OnCheckedChanged="rbContent_CheckedChanged" />
<xc:xcRadioButton ID="rbNone" runat="server" OnCheckedChanged="rbNone_CheckedChanged" />
<xc:xcLabel ID="lblMoveSiteContentSett" runat="server" />
<asp:PlaceHolder ID="phTempLoc" runat="server" />
<xc:xcLabel ID="XcLabel7" runat="server" />
<asp:Panel ID="Panel1" runat="server" />
<xc:xcLabel ID="XcLabel3" runat="server" />
<xc:xcTextBox ID="txtPath" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<xc:xcLabel ID="XcLabel18" runat="server" />
<xc:xcDropDownList ID="ddFarmsDes" runat="server" OnSelectedIndexChanged="ddFarmsDes_SelectedIndexChanged" />
<xc:xcLabel ID="XcLabel19" runat="server" />
<xc:xcTextBox ID="txtDESTURL" runat="server" />
<xc:xcLabel ID="XcLabel16" runat="server" />
<xc:xcButton ID="xcBrowseDes" runat="server" OnClick="xcBrowseDes_Click" />
<xc:xcLabel ID="lblDestinationURL" runat="server" />
<asp:PlaceHolder ID="phDestinationUrls" runat="server" />
<xc:xcListBox ID="lbDestinationUrls" runat="server" OnSelectedIndexChanged="lbDestinationUrls_SelectedIndexChanged" />
<asp:PlaceHolder ID="phContentDBSelection" runat="server" />
<xc:xcLabel ID="lblContentDBDesc" runat="server" />
<xc:xcLabel ID="lblCurrentContentDBlbl" runat="server" />
<xc:xcLabel ID="lblCurrentContentDB" runat="server" />
<xc:xcLabel ID="lblSelectContentDB" runat="server" />
<xc:xcDropDownList ID="ddlContentDB" runat="server" />
<asp:HyperLink ID="linkContentDBReport" runat="server" />
<xc:xcCheckBox ID="chkMoveMethod" runat="server" OnCheckedChanged="chkMoveMethod_CheckedChanged" />
<asp:PlaceHolder ID="phBackup" runat="server" />
<xc:xcLabel ID="XcLabel5" runat="server" />
<uc:xcDelayedDelete ID="DelayedDeleteUC" runat="server" />
<asp:PlaceHolder ID="phCopyMoveAdvancedSettings" runat="server" />
<xc:xcLabel ID="lblAdvancedSettings1" runat="server" />
<xc:xcCheckBox ID="chkCompress" runat="server" />
<xc:xcCheckBox ID="chkExcludeDepend" runat="server" />
<xc:xcCheckBox ID="IncludeWorkflowsCheckBox" runat="server" />
<xc:xcLabel ID="lblVersion" runat="server" />
<xc:xcDropDownList ID="ddlVersions" runat="server" />
<asp:PlaceHolder ID="phUserCred" runat="server" />
<uc:UserCredential ID="userCredUC" runat="server" />
<asp:PlaceHolder ID="phInitialTemplate" runat="server" />
<xc:xcLabel ID="xcLblInitialDest1" runat="server" />
<xc:xcCheckBox ID="chkTemplate1" runat="server" />
<asp:Button ID="btnWhatdoes1" runat="server" />
<asp:PlaceHolder ID="phBrowseSettings" runat="server" />
<xc:xcLabel ID="XcLabel4" runat="server" />
<asp:PlaceHolder ID="phOverwrite" runat="server" />
<xc:xcLabel ID="XcLabel15" runat="server" />
<xc:xcLabel ID="lblDestinationOverwrite" runat="server" />
<xc:xcLabel ID="XcLabel11" runat="server" />
<xc:xcLabel ID="lblBackupDestinationSite" runat="server" />
<xc:xcLabel ID="XcLabel12" runat="server" />
<xc:xcLabel ID="lblDestinationBackupLoc" runat="server" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<xc:xcLabel ID="lblDestinationSecurity" runat="server" />
<asp:PlaceHolder ID="phNavigationSettings" runat="server" />
<xc:xcLabel ID="XcLabel8" runat="server" />
<xc:xcLabel ID="lblQuickLunch" runat="server" />
<xc:xcLabel ID="XcLabel9" runat="server" />
<xc:xcLabel ID="lblDisplayTopLinkBar" runat="server" />
<xc:xcLabel ID="XcLabel10" runat="server" />
<xc:xcLabel ID="lblUseTopLinkBar" runat="server" />
<asp:PlaceHolder ID="phInitialsiteTemp" runat="server" />
<xc:xcLabel ID="XcLabel13" runat="server" />
<xc:xcLabel ID="lblDestinationTemplate" runat="server" />
<asp:PlaceHolder ID="phContentDB" runat="server" />
<xc:xcLabel ID="XcLabel17" runat="server" />
<xc:xcLabel ID="lblContentDB" runat="server" />
<asp:PlaceHolder ID="phDestinationUser" runat="server" />
<xc:xcLabel ID="XcLabel14" runat="server" />
<xc:xcLabel ID="lblDestinationUser" runat="server" />
</asp:Content>
