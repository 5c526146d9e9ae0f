<%@ Page Language="C#" Inherits="xcAdmin.xcProvisionRequests" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updHidden" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:HiddenField ID="HiddenField1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlTemplates" runat="server" />
<xc:xcLabel ID="lblFolderFilter" runat="server" />
<xc:xcDropDownList ID="drpFolderFilter" runat="server" OnSelectedIndexChanged="drpFolderFilter_SelectedIndexChanged" />
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<asp:UpdatePanel ID="updgrd" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcGrid ID="grdRequest" runat="server" OnItemCreated="grdRequest_ItemCreated" OnItemDataBound="grdRequest_ItemDataBound" OnPreRender="grdRequest_PreRender" OnDeleteCommand="grdRequest_DeleteCommand" OnNeedDataSource="grdRequest_NeedDataSource" OnSortCommand="grdRequest_SortCommand" OnPageSizeChanged="grdRequest_PageSizeChanged" OnPageIndexChanged="grdRequest_PageIndexChanged" OnSelectedIndexChanged="grdRequest_SelectedIndexChanged" OnItemCommand="grdRequest_ItemCommand" OnUpdateCommand="grdRequest_UpdateCommand" OnInsertCommand="grdRequest_InsertCommand" />
</asp:Content>
