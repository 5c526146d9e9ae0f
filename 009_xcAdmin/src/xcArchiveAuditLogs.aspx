<%@ Page Language="C#" Inherits="xcAdmin.xcArchiveAuditLogs" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="udpArchiveAuditLogs" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<xc:xcLabel ID="lblNumberOfDaysToRetain" runat="server" />
<xc:xcTextBox ID="txtDaysToRetain" runat="server" />
<xc:xcLabel ID="DaysError" runat="server" />
</asp:Content>
