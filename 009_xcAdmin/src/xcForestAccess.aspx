<%@ Page Language="C#" Inherits="xcAdmin.xcForestAccess" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updForestPnl" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<xc:xcGrid ID="xcGridForest" runat="server" OnUpdateCommand="xcGridForest_UpdateCommand" OnDeleteCommand="xcGridForest_DeleteCommand" OnCancelCommand="xcGridForest_CancelCommand" OnEditCommand="xcGridForest_EditCommand" OnPreRender="xcGridForest_PreRender" OnItemDataBound="xcGridForest_ItemDataBound" />
</asp:Content>
