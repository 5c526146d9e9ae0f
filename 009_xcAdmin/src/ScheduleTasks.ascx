<%@ Control Language="C#" Inherits="xcAdmin.ScheduleTasks" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<asp:UpdatePanel ID="updSched" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcButton ID="btnRefresh" runat="server" />
<xc:xcGrid ID="RadGrid1" runat="server" OnItemDataBound="RadGrid1_ItemDataBound" OnPreRender="RadGrid1_PreRender" />
