<%@ Page Language="C#" Inherits="xcAdmin.xcAuditMgr" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="SetAudit" Src="~/SetAudit.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblAuditHeader" runat="server" />
<uc:SetAudit ID="SetAudit" runat="server" />
<asp:Timer ID="Timer1" runat="server" OnTick="Timer1_Tick" />
</asp:Content>
