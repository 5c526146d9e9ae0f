<%@ Page Language="C#" Inherits="xcAdmin.xcFarmEdit" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updFarmPnl" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<xc:xcGrid ID="xcGridFarm" runat="server" OnDeleteCommand="xcGridFarm_DeleteCommand" OnCancelCommand="xcGridFarm_CancelCommand" OnUpdateCommand="xcGridFarm_UpdateCommand" OnEditCommand="xcGridFarm_EditCommand" OnItemDataBound="xcGridFarm_ItemDataBound" OnItemCommand="xcGridFarm_ItemCommand" />
</asp:Content>
