<%@ Page Language="C#" Inherits="xcAdmin.xcProvisioningSetup" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updAccount" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlAccounts" runat="server" />
<xc:xcGrid ID="grdAccount" runat="server" OnNeedDataSource="grdAccount_NeedDataSource" OnCancelCommand="grdAccount_CancelCommand" OnInsertCommand="grdAccount_InsertCommand" OnUpdateCommand="grdAccount_UpdateCommand" OnEditCommand="grdAccount_EditCommand" OnItemDataBound="grdAccount_ItemDataBound" OnItemCommand="grdAccount_ItemCommand" />
</asp:Content>
