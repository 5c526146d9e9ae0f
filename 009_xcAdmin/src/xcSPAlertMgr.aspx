<%@ Page Language="C#" Inherits="xcAdmin.xcSPAlertMgr" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="SPAlertMaint" Src="~/SPAlertMaint.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updSPMgr" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<uc:SPAlertMaint ID="ctlAlertSearch" runat="server" />
<xc:xcMultiView ID="mvAlrtSrch" runat="server">
<xc:xcView ID="View1" runat="server" />
</xc:xcMultiView>
<xc:xcPlusButton ID="XcPlusAlrtSrch" runat="server" />
<xc:xcMultiView ID="mvAlrtUpdt" runat="server">
<xc:xcView ID="View2" runat="server" />
</xc:xcMultiView>
<xc:xcPlusButton ID="XcPlusAlrtUpdt" runat="server" />
<xc:xcButton ID="btnSelectAll" runat="server" />
<asp:UpdatePanel ID="pnlGrid" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcGrid ID="grdSPAlerts" runat="server" />
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<xc:xcPanel ID="pnlMgr" runat="server" />
<xc:xcLabel ID="Label5" runat="server" />
<xc:xcButton ID="btnApplySearch" runat="server" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<uc:SPAlertMaint ID="ctlAlertChgs" runat="server" />
<xc:xcButton ID="btnUpdateSelected" runat="server" />
<xc:xcButton ID="btnDeleteSelected" runat="server" />
</asp:Content>
