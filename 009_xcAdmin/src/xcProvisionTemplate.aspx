<%@ Page Language="C#" Inherits="xcAdmin.xcProvisionTemplate" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<asp:UpdatePanel ID="updTemplateMgr" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<xc:xcPanel ID="pnlTemplates" runat="server" />
<asp:UpdatePanel ID="updgrd" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcGrid ID="grdCustTemp" runat="server" OnItemCreated="grdCustTemp_ItemCreated" OnNeedDataSource="grdCustTemp_NeedDataSource" OnSortCommand="grdCustTemp_SortCommand" OnPageSizeChanged="grdCustTemp_PageSizeChanged" OnPageIndexChanged="grdCustTemp_PageIndexChanged" OnItemCommand="grdCustTemp_ItemCommand" OnUpdateCommand="grdCustTemp_UpdateCommand" />
</asp:Content>
