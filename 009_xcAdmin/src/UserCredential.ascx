<%@ Control Language="C#" Inherits="xcAdmin.UserCredential" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<xc:xcCheckBox ID="chkTitle" runat="server" OnCheckedChanged="chkTitle_CheckedChanged" />
<asp:ImageButton ID="btnShowInfo" runat="server" OnClick="btnShowInfo_Click" />
<xc:xcLabel ID="lblDomain" runat="server" />
<xc:xcTextBox ID="txtDomain" runat="server" />
<xc:xcLabel ID="lblLogin" runat="server" />
<xc:xcTextBox ID="txtLogin" runat="server" />
<xc:xcLabel ID="lblPassword" runat="server" />
<xc:xcTextBox ID="txtPassword" runat="server" />
<xc:xcLabel ID="lblConfirmPassword" runat="server" />
<xc:xcTextBox ID="txtPassword2" runat="server" />
