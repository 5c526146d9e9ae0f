<%@ Page Language="C#" Inherits="xcAdmin.xcCPAlertsMgrEx" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server" />
<telerik:RadAjaxPanel ID="RadAjaxPanel1" runat="server" />
<xc:xcTitleBox ID="titleBoxSiteHeader" runat="server" />
<xc:xcTitleBox ID="titleBoxListAndItemHeader" runat="server" />
</asp:Content>
