<%@ Control Language="C#" Inherits="xcAdmin.xcDQCheckBoxQuestion" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:UpdatePanel ID="updUC" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcCheckBox ID="dqAnswer" runat="server" OnCheckedChanged="dqAnswer_CheckedChanged" />
<xc:xcLabel ID="lblRequired" runat="server" />
