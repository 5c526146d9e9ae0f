<%@ Page Language="C#" Inherits="xcAdmin.SensitiveDocumentActivity" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadCodeBlock ID="RadCodeBlock1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<telerik:RadAjaxPanel ID="RadAjaxPanelBase" runat="server" />
<xc:xcLabel ID="SelectionLabel" runat="server" />
<img runat="server" id="selectionIcon" />
<a runat="server" id="SelectionReference"></a>
<telerik:RadTileList ID="RadTileList1" runat="server" />
<div runat="server" id="TileOneValue"></div>
<div runat="server" id="TileTwoValue"></div>
<div runat="server" id="TileThreeValue"></div>
<asp:Literal ID="lit" runat="server" />
<div runat="server" id="TileFourValue"></div>
<xc:xcLabel ID="Label1" runat="server" />
<xc:xcDropDownList ID="SeverityLevel" runat="server" />
<xc:xcLabel ID="LabelFromDate" runat="server" />
<xc:xcDatePicker ID="StartDatePicker" runat="server" />
<xc:xcLabel ID="LabelToDate" runat="server" />
<xc:xcDatePicker ID="EndDatePicker" runat="server" />
<xc:xcButton ID="RadButtonRefresh" runat="server" />
<xc:xcDropDownList ID="drpExportType" runat="server" />
<xc:xcButton ID="RadButtonExport" runat="server" />
<telerik:RadTabStrip ID="RadTabStrip1" runat="server" OnTabClick="RadTabStrip1_TabClick" />
<asp:MultiView ID="MultiView1" runat="server">
<asp:View ID="ViewChart" runat="server" />
<asp:View ID="ViewFiles" runat="server" />
<asp:View ID="ViewUsers" runat="server" />
<asp:View ID="ViewActivity" runat="server" />
</asp:MultiView>
<telerik:RadAjaxPanel ID="RadAjaxPanel0" runat="server" />
<asp:HiddenField ID="ChartDateFormatHiddenField" runat="server" />
<telerik:RadHtmlChart ID="LineChart" runat="server" />
<telerik:RadAjaxPanel ID="RadAjaxPanel1" runat="server" />
<xc:xcGrid ID="RadGridFiles" runat="server" OnNeedDataSource="RadGridFiles_NeedDataSource" OnSortCommand="RadGridFiles_SortCommand" OnExportCellFormatting="RadGridFiles_ExportCellFormatting" />
<telerik:RadAjaxPanel ID="RadAjaxPanel2" runat="server" />
<xc:xcGrid ID="RadGridUsers" runat="server" OnNeedDataSource="RadGridUsers_NeedDataSource" OnSortCommand="RadGridUsers_SortCommand" />
<telerik:RadAjaxPanel ID="RadAjaxPanel3" runat="server" />
<xc:xcGrid ID="RadGridActivity" runat="server" OnNeedDataSource="RadGridActivity_NeedDataSource" OnSortCommand="RadGridActivity_SortCommand" />
</asp:Content>
