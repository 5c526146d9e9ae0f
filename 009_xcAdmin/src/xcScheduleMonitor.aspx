<%@ Page Language="C#" Inherits="xcAdmin.xcScheduleMonitor" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<asp:UpdatePanel ID="updMain" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlSwitchCtrl" runat="server" />
<xc:xcRadioButton ID="rbtnControlPointJobs" runat="server" OnCheckedChanged="rbtnControlPointJobs_CheckedChanged" />
<xc:xcRadioButton ID="rbtnExternaltJobs" runat="server" OnCheckedChanged="rbtnExternaltJobs_CheckedChanged" />
<xc:xcPanel ID="pnlCPJobs" runat="server" />
<xc:xcLabel ID="lblMonitorFilterTitle" runat="server" />
<xc:xcLabel ID="lblStart" runat="server" />
<xc:xcDatePicker ID="dtStart" runat="server" />
<xc:xcLabel ID="lblEnd" runat="server" />
<xc:xcDatePicker ID="dtEnd" runat="server" />
<xc:xcButton ID="btnAllDates" runat="server" />
<xc:xcLabel ID="lblStatus" runat="server" />
<xc:xcListBox ID="lstStatus" runat="server" />
<xc:xcLabel ID="IncludeJobTypesLabel" runat="server" />
<xc:xcListBox ID="JobTypesListBox" runat="server" />
<xc:xcLabel ID="lblJobName" runat="server" />
<xc:xcTextBox ID="txtJobName" runat="server" />
<xc:xcCheckBox ID="cbSuppressChildren" runat="server" />
<xc:xcLabel ID="lblAutoRefreshTitle" runat="server" />
<xc:xcCheckBox ID="chkAutoRefresh" runat="server" OnCheckedChanged="chkAutoRefresh_Changed" />
<xc:xcLabel ID="lblRefreshRate" runat="server" />
<xc:xcTextBox ID="txtRefreshRate" runat="server" />
<xc:xcLabel ID="lblUnitInverval" runat="server" />
<xc:xcLabel ID="lblInAutoRefresh" runat="server" />
<xc:xcButton ID="btnRefresh" runat="server" />
<xc:xcButton ID="btnSelectAll" runat="server" />
<xc:xcButton ID="btnRunSchedJobs" runat="server" />
<xc:xcGrid ID="grdMonitorList" runat="server" />
<xc:xcPanel ID="pnlExternalJobs" runat="server" />
</asp:Content>
