<%@ Page Language="C#" Inherits="velsaRa.xcMostLeastReport" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="pnlPrompts" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:Table ID="tblPrompts" runat="server" />
<xc:xcLabel ID="lblAdvancedSettings1" runat="server" />
<asp:Table ID="tblAdvPrompts" runat="server" />
<uc:PeopleEditorControl ID="Users" runat="server" />
<asp:UpdatePanel ID="upCriteria" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlReportParam" runat="server" />
<xc:xcRadioButton ID="rbSiteReportType" runat="server" />
<xc:xcRadioButton ID="rbListReportType" runat="server" />
<xc:xcLabel ID="lblIncludeReport" runat="server" />
<xc:xcListBox ID="lstIncludeReport" runat="server" />
<xc:xcPanel ID="pnlActivityDates" runat="server" />
<xc:xcLabel ID="lblStartDate" runat="server" />
<xc:xcLabel ID="lblEndDate" runat="server" />
<xc:xcDatePicker ID="dtStartDate" runat="server" />
<xc:xcDatePicker ID="dtEndDate" runat="server" />
<xc:xcLabel ID="lblLast30" runat="server" />
<xc:xcPanel ID="pnlStorageThresholds" runat="server" />
<xc:xcLabel ID="lblStorageLimitResultsTo" runat="server" />
<xc:xcTextBox ID="txtStorageBxLimitResultsTo" runat="server" />
<xc:xcLabel ID="lblStorage" runat="server" />
<xc:xcTextBox ID="txtBxStorage" runat="server" />
<xc:xcLabel ID="lblStorageListSize" runat="server" />
<xc:xcTextBox ID="txtStorageBxListSize" runat="server" />
<xc:xcLabel ID="lblLimitToSiteDefinitions" runat="server" />
<xc:xcListBox ID="lstSiteDefinitions" runat="server" />
<xc:xcLabel ID="lblListDefinitions" runat="server" />
<xc:xcListBox ID="lstListDefinitions" runat="server" />
<xc:xcCheckBox ID="chkBxOmitHiddenLists" runat="server" />
<xc:xcPanel ID="pnlStorageActivityDates" runat="server" />
<xc:xcLabel ID="lblStorageStartDate" runat="server" />
<xc:xcLabel ID="lblStorageEndDate" runat="server" />
<xc:xcDatePicker ID="dtStorageStartDate" runat="server" />
<xc:xcDatePicker ID="dtStorageEndDate" runat="server" />
<xc:xcLabel ID="lblStorageLast30" runat="server" />
<xc:xcPanel ID="pnlActivityThresholds" runat="server" />
<xc:xcLabel ID="lblLimitResultsTo" runat="server" />
<telerik:RadNumericTextBox ID="txtBxLimitResultsTo" runat="server" />
<xc:xcLabel ID="lblRequests" runat="server" />
<telerik:RadNumericTextBox ID="txtBxRequests" runat="server" />
<xc:xcLabel ID="lblListSize" runat="server" />
<xc:xcTextBox ID="txtBxListSize" runat="server" />
<xc:xcLabel ID="lblUrlContains" runat="server" />
<xc:xcCheckBox ID="chkBxUseCachedData" runat="server" />
<xc:xcTextBox ID="txtBxUrlContains" runat="server" />
<xc:xcCheckBox ID="chkBxOpenDrillDowns" runat="server" />
</asp:Content>
