<%@ Control Language="C#" Inherits="xcAdmin.xcDQLibraryListQuestion" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:UpdatePanel ID="updUC" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="dqQuestion" runat="server" />
<asp:UpdatePanel ID="updList" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="dqAnswer" runat="server" />
<xc:xcButton ID="xcBrowseDes" runat="server" OnClick="xcBrowseDes_Click" />
<xc:xcButton ID="btnClearList" runat="server" OnClick="btnClearList_Click" />
<xc:xcLabel ID="lblRequired" runat="server" />
