<%@ Page Language="C#" Inherits="xcAdmin.cpDetailedClassificationAnalysis" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<xc:xcLabel ID="txtScanName" runat="server" />
<xc:xcLabel ID="txtScanDate" runat="server" />
<xc:xcGrid ID="grdDetail" runat="server" OnNeedDataSource="grdDetail_NeedDataSource" OnPageSizeChanged="grdDetail_PageSizeChanged" OnPageIndexChanged="grdDetail_PageIndexChanged" OnItemCreated="grdDetail_ItemCreated" OnItemDataBound="grdDetail_ItemDataBound" OnItemCommand="grdDetail_ItemCommand" />
<xc:xcTextBox ID="txtSearch" runat="server" />
<telerik:RadDropDownList ID="drpReclassify" runat="server" />
<telerik:RadButton ID="btnReclassify" runat="server" />
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<asp:UpdatePanel ID="updMain" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblScanName" runat="server" />
<xc:xcLabel ID="lblScanDate" runat="server" />
<xc:xcLabel ID="lblSearch" runat="server" />
<asp:ImageButton ID="btnSearch" runat="server" OnClick="btnSearch_Click" />
<xc:xcButton ID="btnClear" runat="server" OnClick="btnClear_Click" />
<asp:UpdatePanel ID="updTabs" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadTabStrip ID="SeverityTabStrip" runat="server" OnTabClick="SeverityTabStrip_TabClick" />
<asp:UpdatePanel ID="updgrd" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
</asp:Content>
