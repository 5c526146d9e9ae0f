<%@ Control Language="C#" Inherits="xcAdmin.UserControls.ApprovalPeoplePicker" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<telerik:RadCodeBlock ID="RadCodeBlock2" runat="server" />
<asp:UpdatePanel ID="UpdateApprovalView1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadButton ID="AddButton" runat="server" />
<telerik:RadButton ID="EditButton" runat="server" />
<telerik:RadButton ID="DeleteButton" runat="server" />
<xc:xcLabel ID="NotifierLabel" runat="server" />
<xc:xcGrid ID="ApprovalGrid" runat="server" />
