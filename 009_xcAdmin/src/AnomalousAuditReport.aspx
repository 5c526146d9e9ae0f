<%@ Page Language="C#" Inherits="xcAdmin.xcAnomolusActivity" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<asp:UpdatePanel ID="updMain" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadTileList ID="RadTileList1" runat="server" OnTileClick="RadTileList1_TileClick" />
<asp:Literal ID="lblTotalEventsTitle" runat="server" />
<div runat="server" id="lblTotalEvents"></div>
<asp:Literal ID="lblHighRiskEventsTitle" runat="server" />
<div runat="server" id="lblHighRiskEvents"></div>
<asp:Literal ID="lblNumberOfUsersTitle" runat="server" />
<div runat="server" id="lblNumberOfUsers"></div>
<asp:Literal ID="lblRiskScoreTitle" runat="server" />
<asp:UpdatePanel ID="updRiskScore" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<div runat="server" id="lblRiskScore"></div>
<xc:xcLabel ID="lblUserFilter" runat="server" />
<uc:PeopleEditorControl ID="ctrlPeopleEditor" runat="server" />
<xc:xcLabel ID="lblStartDate" runat="server" />
<xc:xcDatePicker ID="dtStartDate" runat="server" />
<xc:xcLabel ID="lblEndDate" runat="server" />
<xc:xcDatePicker ID="dtEndDate" runat="server" />
<xc:xcButton ID="btnRefresh" runat="server" />
<asp:UpdatePanel ID="updgrd" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcGrid ID="grdActivityList" runat="server" OnNeedDataSource="grdActivityList_NeedDataSource" OnSortCommand="grdActivityList_SortCommand" OnPageSizeChanged="grdActivityList_PageSizeChanged" OnPageIndexChanged="grdActivityList_PageIndexChanged" OnItemDataBound="grdActivityList_ItemDataBound" OnItemCommand="grdActivityList_ItemCommand" />
<xc:xcLabel ID="lblNoResultDisplay" runat="server" />
</asp:Content>
