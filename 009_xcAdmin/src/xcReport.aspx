<%@ Page Language="C#" Inherits="xcAdmin.xcReport" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="pnlPrompts" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:Table ID="tblPrompts" runat="server" />
<xc:xcLabel ID="lblAdvancedSettings1" runat="server" />
<asp:Table ID="tblAdvPrompts" runat="server" />
<uc:PeopleEditorControl ID="Users" runat="server" />
<xc:xcPanel ID="pnlAllPrompts" runat="server" />
<xc:xcPanel ID="pnlAdvanced" runat="server" />
</asp:Content>
