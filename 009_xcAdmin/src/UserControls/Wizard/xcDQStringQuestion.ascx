<%@ Control Language="C#" Inherits="xcAdmin.xcDQStringQuestion" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:UpdatePanel ID="updUC" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="dqQuestion" runat="server" />
<xc:xcTextBox ID="dqAnswer" runat="server" OnTextChanged="dqAnswer_TextChanged" />
<xc:xcLabel ID="lblRequired" runat="server" />
