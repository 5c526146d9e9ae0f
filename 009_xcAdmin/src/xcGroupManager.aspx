<%@ Page Language="C#" Inherits="xcAdmin.xcGroupManager" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="TreeBuilder" Src="~/TreeBuilder.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updUp" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="upTreeBuilderUp" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updDown" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="upTreeBuilderDown" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<xc:xcPanel ID="pnlBase" runat="server" />
<xc:xcPanel ID="pnlTopBlock" runat="server" />
<xc:xcPanel ID="pnlSelectionUp" runat="server" />
<xc:xcGrid ID="xcGridDown" runat="server" OnNeedDataSource="xcGridDown_NeedDataSource" OnItemCommand="xcGridDown_ItemCommand" OnSelectedIndexChanged="xcGridDown_SelectedIndexChanged" OnDeleteCommand="xcGridDown_DeleteCommand" OnItemDataBound="xcGridDown_ItemDataBound" OnPreRender="xcGridDown_PreRender" OnSortCommand="xcGridDown_SortCommand" />
<xc:xcGrid ID="xcGridUp" runat="server" OnItemCommand="xcGridUp_ItemCommand" OnSelectedIndexChanged="xcGridUp_SelectedIndexChanged" OnItemDataBound="xcGridUp_ItemDataBound" OnPreRender="xcGridUp_PreRender" OnCancelCommand="xcGridUp_CancelCommand" OnEditCommand="xcGridUp_EditCommand" OnUpdateCommand="xcGridUp_UpdateCommand" OnSortCommand="xcGridUp_SortCommand" OnNeedDataSource="xcGridUp_NeedDataSource" OnDeleteCommand="xcGridUp_DeleteCommand" />
<xc:xcButton ID="btnNewAssoc" runat="server" OnClick="btnNewAssoc_Click" />
<xc:xcButton ID="btnSync" runat="server" OnClick="btnSync_Click" />
<xc:xcButton ID="btnDissolveAssoc" runat="server" OnClick="btnDissolveAssoc_Click" />
<xc:xcButton ID="btnDeleteAssoc" runat="server" OnClick="btnDeleteAssoc_Click" />
<xc:xcPanel ID="pnlPickerUp" runat="server" />
<uc:TreeBuilder ID="TreeBuilderMasterUp" runat="server" />
<xc:xcButton ID="btnCreateNewGroup" runat="server" OnClick="btnCreateNewGroup_Click" />
<xc:xcButton ID="btnApplyUp" runat="server" OnClick="btnApplyUp_Click" />
<xc:xcButton ID="btnCancelUp" runat="server" OnClick="btnCancelUp_Click" />
<xc:xcPanel ID="pnlBottomBlock" runat="server" />
<xc:xcPanel ID="pnlSelectionDown" runat="server" />
<xc:xcButton ID="btnAdoptNew" runat="server" OnClick="btnAdoptNew_Click" />
<xc:xcButton ID="btnDisconnect" runat="server" OnClick="btnDisconnect_Click" />
<xc:xcButton ID="btnDeleteGroup" runat="server" OnClick="btnDeleteGroup_Click" />
<xc:xcPanel ID="pnlPickerDown" runat="server" />
<uc:TreeBuilder ID="TreeBuilderMasterDown" runat="server" />
<xc:xcButton ID="btnApplyDown" runat="server" OnClick="btnApplyDown_Click" />
<xc:xcButton ID="btnCancelDown" runat="server" OnClick="btnCancelDown_Click" />
</asp:Content>
