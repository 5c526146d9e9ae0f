<%@ Page Language="C#" Inherits="xcAdmin.xcListItemCopy" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="UserCredential" Src="~/UserCredential.ascx" %>
<%@ Register TagPrefix="uc" TagName="xcDelayedDelete" Src="~/xcDelayedDelete.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updFarmPnl1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<xc:xcTreeView ID="xcTree" runat="server" OnNodeClick="xcTree_NodeClick" />
<xc:xcLabel ID="lblNoRecordMessage" runat="server" />
<telerik:RadGrid ID="RadGrid1" runat="server" OnNeedDataSource="RadGrid1_NeedDataSource" OnColumnCreating="RadGrid1_ColumnCreating" OnItemCommand="RadGrid1_ItemCommand" OnItemDataBound="RadGrid1_ItemDataBound" />
<xc:xcLabel ID="lblTotalCount" runat="server" />
<asp:HiddenField ID="hdCacheID" runat="server" />
<asp:HiddenField ID="hdType" runat="server" />
<asp:HiddenField ID="hdSiteGuid" runat="server" />
<asp:HiddenField ID="hdWebGuid" runat="server" />
<asp:HiddenField ID="hdGuid" runat="server" />
<asp:HiddenField ID="hdDestinationUser" runat="server" />
<asp:HiddenField ID="hdSecurity" runat="server" />
<asp:HiddenField ID="hdFolderId" runat="server" />
<asp:HiddenField ID="hdDestinationBelvovanURL" runat="server" />
<asp:HiddenField ID="hdDestFarmID" runat="server" />
<asp:HiddenField ID="hdOvrwrtDest" runat="server" />
<asp:HiddenField ID="hdDestSiteURL" runat="server" />
<asp:HiddenField ID="hdDestBackup" runat="server" />
<asp:HiddenField ID="hdDestLoc" runat="server" />
<asp:HiddenField ID="hdRelativeDest" runat="server" />
<asp:HiddenField ID="hdDesGuid" runat="server" />
<asp:HiddenField ID="hdDestinationFields" runat="server" />
<asp:HiddenField ID="hdSourceFields" runat="server" />
<asp:HiddenField ID="hdDestListIsRootWeb" runat="server" />
<asp:HiddenField ID="hdDestSiteTitle" runat="server" />
<asp:HiddenField ID="hdDestListName" runat="server" />
<asp:HiddenField ID="hdDestURL" runat="server" />
<asp:HiddenField ID="hdServiceAccnt" runat="server" />
<asp:PlaceHolder ID="phRetainObjIds" runat="server" />
<xc:xcLabel ID="XcLabel3" runat="server" />
<asp:CheckBox ID="chkBxReatinObjIds" runat="server" />
<asp:PlaceHolder ID="phVersioning" runat="server" />
<xc:xcLabel ID="XcLabel10" runat="server" />
<xc:xcLabel ID="lblVersion" runat="server" />
<xc:xcDropDownList ID="ddlVersions" runat="server" />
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
<asp:PlaceHolder ID="phMapping" runat="server" />
<xc:xcLabel ID="XcLabel9" runat="server" />
<asp:Table ID="tblControl" runat="server" />
<asp:PlaceHolder ID="phBackup" runat="server" />
<xc:xcLabel ID="XcLabel5" runat="server" />
<uc:xcDelayedDelete ID="DelayedDeleteUC" runat="server" />
<xc:xcLabel ID="lblAdvancedSettings1" runat="server" />
<xc:xcCheckBox ID="chkCompress" runat="server" />
<xc:xcCheckBox ID="chkExcludeDepend" runat="server" />
<uc:UserCredential ID="userCredUC" runat="server" />
<asp:PlaceHolder ID="phBrowseSettings" runat="server" />
<xc:xcLabel ID="XcLabel4" runat="server" />
<asp:PlaceHolder ID="phSecurity" runat="server" />
<xc:xcLabel ID="XcLabel8" runat="server" />
<xc:xcLabel ID="lblSecuritySett" runat="server" />
<asp:PlaceHolder ID="phOverwrite" runat="server" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<xc:xcLabel ID="lblDestinationOverwrite" runat="server" />
<xc:xcLabel ID="XcLabel2a" runat="server" />
<xc:xcLabel ID="lblDestinationBackup" runat="server" />
<xc:xcLabel ID="XcLabel7" runat="server" />
<xc:xcLabel ID="lblDestinationBackupLoc" runat="server" />
<asp:PlaceHolder ID="phDestinationUser" runat="server" />
<xc:xcLabel ID="XcLabel14" runat="server" />
<xc:xcLabel ID="lblDestinationUser" runat="server" />
</asp:Content>
