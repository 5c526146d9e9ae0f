<%@ Control Language="C#" Inherits="xcAdmin.xcDQBooleanQuestion" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:UpdatePanel ID="updUC" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="dqQuestion" runat="server" />
<xc:xcRadioButton ID="dqAnswerYes" runat="server" />
<xc:xcRadioButton ID="dqAnswerNo" runat="server" />
<xc:xcLabel ID="lblRequired" runat="server" />
