<%@ Page Language="C#" Inherits="velsaRa.cpLicenseInfo" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server" id="Head1"></head>
<body>
<form runat="server" id="form1">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server" />
<xc:xcMultiView ID="MultiViewLicenseManagement" runat="server">
<asp:View ID="LicenseManagementPageView" runat="server" />
<asp:View ID="ChangeLicenseView" runat="server" />
</xc:xcMultiView>
<xc:xcLabel ID="LblTitle" runat="server" />
<xc:xcLabel ID="lblCompanyName" runat="server" />
<xc:xcLabel ID="lblValCompanyName" runat="server" />
<xc:xcLabel ID="lblLicType" runat="server" />
<xc:xcLabel ID="lblValLicType" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<xc:xcLabel ID="lblLicenseKey" runat="server" />
<xc:xcLabel ID="XcLabel4" runat="server" />
<asp:LinkButton ID="lnkTab1" runat="server" OnClick="lnkTab1_Click" />
<xc:xcLabel ID="lblLicStatus" runat="server" />
<xc:xcLabel ID="lblValLicStatus" runat="server" />
<xc:xcLabel ID="XcLabel11" runat="server" />
<xc:xcLabel ID="lblLicenseFarmCount" runat="server" />
<xc:xcLabel ID="XcLabel13" runat="server" />
<xc:xcLabel ID="lblUsedFarmCount" runat="server" />
<xc:xcLabel ID="XcLabel3" runat="server" />
<xc:xcLabel ID="lblLicenseUserCount" runat="server" />
<xc:xcLabel ID="lblFeaturesLic" runat="server" />
<xc:xcLabel ID="lblValFeaturesLic" runat="server" />
<xc:xcLabel ID="lblExpirationDate" runat="server" />
<xc:xcLabel ID="lblValExpirationDate" runat="server" />
<xc:xcLabel ID="lblRemainingReactDays" runat="server" />
<xc:xcLabel ID="lblValRemainingReactDays" runat="server" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<xc:xcLabel ID="lblLastSyncDate" runat="server" />
<xc:xcLabel ID="lblLicenseInfo" runat="server" />
<xc:xcLabel ID="lblLicLimitedUsers" runat="server" />
<xc:xcLabel ID="lblLimitedFarms" runat="server" />
<telerik:RadButton ID="btnRefreshLicenseInfo" runat="server" />
<xc:xcLabel ID="XcLabel7" runat="server" />
<xc:xcLabel ID="lblFarmName" runat="server" />
<xc:xcLabel ID="lblFarmNameVal" runat="server" />
<xc:xcLabel ID="lblUpdatedDate" runat="server" />
<xc:xcLabel ID="lblUpdatedDateVal" runat="server" />
<xc:xcLabel ID="lblLocalInfo" runat="server" />
<xc:xcLabel ID="lblLicUsedUsersLocal" runat="server" />
<xc:xcLabel ID="lblFarmStatus" runat="server" />
<xc:xcLabel ID="lblValFarmStatus" runat="server" />
<table><tr runat="server" id="trLastUserCount"></tr></table>
<xc:xcLabel ID="lblLastUserCount" runat="server" />
<xc:xcLabel ID="lblValLastUserCount" runat="server" />
<table><tr runat="server" id="trUserCountChanged"></tr></table>
<xc:xcLabel ID="lblUserCountChanged" runat="server" />
<xc:xcLabel ID="lblValUserCountChanged" runat="server" />
<table><tr runat="server" id="trUpdatedToLicensing"></tr></table>
<xc:xcLabel ID="lblUpdatedToLicensingServer" runat="server" />
<xc:xcLabel ID="lblValUpdatedToLicensingServer" runat="server" />
<table><tr runat="server" id="trLastSyncedFarmUserCountInfo"></tr></table>
<xc:xcLabel ID="lblLastSyncedFarmUserCountInfo" runat="server" />
<xc:xcLabel ID="lblValLastSyncedFarmUserCountInfo" runat="server" />
<xc:xcLabel ID="lblMessages" runat="server" />
<div runat="server" id="changeLicenseModal"></div>
<xc:xcLabel ID="XcLabelchangelickey" runat="server" />
<asp:LinkButton ID="lnkTest" runat="server" />
<div runat="server" id="Span1"></div>
<xc:xcLabel ID="XcLabel5" runat="server" />
<xc:xcTextBox ID="txtLicenseKey" runat="server" />
<telerik:RadButton ID="btnOnlineActiavtion" runat="server" />
<xc:xcRadioButton ID="RdoBtnActiveOnline" runat="server" />
<xc:xcRadioButton ID="RdoBtnActiveOffline" runat="server" />
<div runat="server" id="spnOfflineContainsID"></div>
<xc:xcLabel ID="XcLabelcollectactivationdata" runat="server" />
<asp:Button ID="Button1" runat="server" />
<asp:Button ID="Button2" runat="server" />
<xc:xcLabel ID="XcLabelsubmit" runat="server" />
<xc:xcLabel ID="lblpaste" runat="server" />
<xc:xcTextBox ID="txtResponse" runat="server" />
<xc:xcLabel ID="lblORR" runat="server" />
<asp:FileUpload ID="_fileUpload" runat="server" />
<telerik:RadButton ID="RadButton2" runat="server" />
</form>
</body>
</html>
