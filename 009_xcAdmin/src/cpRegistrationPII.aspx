<%@ Page Language="C#" Inherits="xcAdmin.cpRegistrationPII" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updStatus" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblDescription" runat="server" />
<xc:xcLabel ID="lblDescription2" runat="server" />
<xc:xcLabel ID="lblDescription3" runat="server" />
<xc:xcLabel ID="lblDescription4" runat="server" />
<xc:xcLabel ID="lblCurrentUser" runat="server" />
<xc:xcLabel ID="lblUsername" runat="server" />
<xc:xcTextBox ID="txtUsername" runat="server" />
<xc:xcLabel ID="lblPassword" runat="server" />
<xc:xcTextBox ID="txtPassword" runat="server" />
<xc:xcButton ID="btnRegister" runat="server" OnClick="btnRegister_Click" />
<xc:xcButton ID="btnSubmitOrCancel" runat="server" />
<xc:xcButton ID="btnSubmit" runat="server" OnClick="btnSubmit_Click" />
</asp:Content>
