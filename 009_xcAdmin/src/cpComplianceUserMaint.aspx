<%@ Page Language="C#" Inherits="xcAdmin.cpComplianceUserMaint" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updUserPnl" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<xc:xcGrid ID="grdUsers" runat="server" OnDeleteCommand="grdUsers_DeleteCommand" OnNeedDataSource="grdUsers_NeedDataSource" OnSortCommand="grdUsers_SortCommand" OnPageSizeChanged="grdUsers_PageSizeChanged" OnPageIndexChanged="grdUsers_PageIndexChanged" OnItemCommand="grdUsers_ItemCommand" />
</asp:Content>
