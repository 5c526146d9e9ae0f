<%@ Page Language="C#" Inherits="xcAdmin.xcMoveList" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="UserCredential" Src="~/UserCredential.ascx" %>
<%@ Register TagPrefix="uc" TagName="xcDelayedDelete" Src="~/xcDelayedDelete.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<asp:HiddenField ID="hdType" runat="server" />
<asp:HiddenField ID="hdGuid" runat="server" />
<asp:HiddenField ID="hdCacheID" runat="server" />
<asp:HiddenField ID="hdDestinationBelvovanURL" runat="server" />
<asp:HiddenField ID="hdDestFarmID" runat="server" />
<asp:HiddenField ID="hdOvrwrtDest" runat="server" />
<asp:HiddenField ID="hdDestSiteURL" runat="server" />
<asp:HiddenField ID="hdDestBackup" runat="server" />
<asp:HiddenField ID="hdDestLoc" runat="server" />
<asp:HiddenField ID="hdRelativeDest" runat="server" />
<asp:HiddenField ID="hdDesGuid" runat="server" />
<asp:HiddenField ID="hdSecurity" runat="server" />
<asp:HiddenField ID="hdDestinationUser" runat="server" />
<asp:HiddenField ID="hdDestIsRootWeb" runat="server" />
<asp:HiddenField ID="hdDestSiteGuid" runat="server" />
<asp:HiddenField ID="hdDestWebGuid" runat="server" />
<xc:xcLabel ID="XcLabel6" runat="server" />
<asp:Panel ID="Panel1" runat="server" />
<xc:xcLabel ID="lblPath" runat="server" />
<xc:xcTextBox ID="txtPath" runat="server" />
<xc:xcLabel ID="lblDstFrm" runat="server" />
<xc:xcLabel ID="XcLabel18" runat="server" />
<xc:xcDropDownList ID="ddFarmsDes" runat="server" OnSelectedIndexChanged="ddFarmsDes_SelectedIndexChanged" />
<xc:xcLabel ID="XcLabel19" runat="server" />
<xc:xcTextBox ID="txtDESTURL" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<xc:xcButton ID="xcBrowseDes" runat="server" OnClick="xcBrowseDes_Click" />
<xc:xcLabel ID="lblURLDes" runat="server" />
<asp:PlaceHolder ID="phDestinationUrls" runat="server" />
<xc:xcListBox ID="lbDestinationUrls" runat="server" OnSelectedIndexChanged="lbDestinationUrls_SelectedIndexChanged" />
<asp:PlaceHolder ID="phBackup" runat="server" />
<xc:xcLabel ID="XcLabel5" runat="server" />
<uc:xcDelayedDelete ID="DelayedDeleteUC" runat="server" />
<xc:xcLabel ID="lblAdvancedSettings1" runat="server" />
<xc:xcCheckBox ID="chkCompress" runat="server" />
<xc:xcCheckBox ID="chkExcludeDepend" runat="server" />
<xc:xcCheckBox ID="IncludeWorkflowsCheckBox" runat="server" />
<xc:xcLabel ID="lblVersion" runat="server" />
<xc:xcDropDownList ID="ddlVersions" runat="server" />
<uc:UserCredential ID="userCredUC" runat="server" />
<asp:PlaceHolder ID="phBrowseSettings" runat="server" />
<xc:xcLabel ID="XcLabel4" runat="server" />
<asp:PlaceHolder ID="phSecurity" runat="server" />
<xc:xcLabel ID="XcLabel8" runat="server" />
<xc:xcLabel ID="lblSecuritySett" runat="server" />
<asp:PlaceHolder ID="phOverwrite" runat="server" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<xc:xcLabel ID="lblDestinationOverwrite" runat="server" />
<xc:xcLabel ID="XcLabel3" runat="server" />
<xc:xcLabel ID="lblDestinationBackup" runat="server" />
<xc:xcLabel ID="XcLabel7" runat="server" />
<xc:xcLabel ID="lblDestinationBackupLoc" runat="server" />
<asp:PlaceHolder ID="phDestinationUser" runat="server" />
<xc:xcLabel ID="XcLabel14" runat="server" />
<xc:xcLabel ID="lblDestinationUser" runat="server" />
</asp:Content>
