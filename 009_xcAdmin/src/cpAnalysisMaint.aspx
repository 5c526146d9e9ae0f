<%@ Page Language="C#" Inherits="xcAdmin.cpAnalysisMaint" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updUserPnl" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<xc:xcLabel ID="lblStatus" runat="server" />
<xc:xcLabel ID="lblStartDate" runat="server" />
<xc:xcLabel ID="lblEndDate" runat="server" />
<xc:xcListBox ID="lstStatus" runat="server" />
<xc:xcDateTimePicker ID="dtStartDate" runat="server" />
<xc:xcDateTimePicker ID="dtEndDate" runat="server" />
<xc:xcButton ID="btnFilter" runat="server" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<xc:xcLabel ID="lblAutoRefreshTitle" runat="server" />
<xc:xcCheckBox ID="chkAutoRefresh" runat="server" OnCheckedChanged="chkAutoRefresh_Changed" />
<xc:xcLabel ID="lblRefreshRate" runat="server" />
<xc:xcTextBox ID="txtRefreshRate" runat="server" />
<xc:xcLabel ID="lblUnitInverval" runat="server" />
<xc:xcLabel ID="lblInAutoRefresh" runat="server" />
<xc:xcGrid ID="grdSubmissions" runat="server" OnNeedDataSource="grdSubmissions_NeedDataSource" OnSortCommand="grdSubmissions_SortCommand" OnItemDataBound="grdSubmissions_ItemDataBound" OnItemCommand="grdSubmissions_ItemCommand" />
</asp:Content>
