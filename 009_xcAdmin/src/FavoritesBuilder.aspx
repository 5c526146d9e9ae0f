<%@ Page Language="C#" Inherits="xcAdmin.FavoritesBuilder" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="TreeBuilder" Src="~/TreeBuilder.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlMenu" runat="server" />
<xc:xcGrid ID="grdMenus" runat="server" OnItemCreated="grdMenus_ItemCreated" OnItemDataBound="grdMenus_ItemDataBound" OnPreRender="grdMenus_PreRender" OnDeleteCommand="grdMenus_DeleteCommand" OnUpdateCommand="grdMenus_UpdateCommand" OnInsertCommand="grdMenus_InsertCommand" OnNeedDataSource="grdMenus_NeedDataSource" OnSortCommand="grdMenus_SortCommand" OnPageSizeChanged="grdMenus_PageSizeChanged" OnPageIndexChanged="grdMenus_PageIndexChanged" OnSelectedIndexChanged="grdMenus_SelectedIndexChanged" OnItemCommand="grdMenus_ItemCommand" />
<xc:xcLabel ID="lblCopyFrom" runat="server" />
<xc:xcDropDownList ID="drpMenus" runat="server" OnSelectedIndexChanged="drpMenus_SelectedIndexChanged" />
<asp:UpdatePanel ID="updSaveButtons" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcButton ID="btnSave" runat="server" OnClick="btnSave_Click" />
<xc:xcButton ID="btnSaveMenu" runat="server" OnClick="btnSaveMenu_Click" />
<xc:xcButton ID="btnUpdate" runat="server" OnClick="btnUpdate_Click" />
<xc:xcButton ID="btnRealAdd" runat="server" OnClick="btnRealAdd_Click" />
<xc:xcPanel ID="pnlBuilder" runat="server" />
<uc:TreeBuilder ID="TreeBuilder1" runat="server" />
</asp:Content>
