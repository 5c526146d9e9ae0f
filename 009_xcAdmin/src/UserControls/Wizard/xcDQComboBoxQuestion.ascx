<%@ Control Language="C#" Inherits="xcAdmin.xcDQComboBoxQuestion" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:UpdatePanel ID="updUC" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="dqQuestion" runat="server" />
<xc:xcDropDownList ID="dqAnswer" runat="server" OnSelectedIndexChanged="dqAnswer_SelectedIndexChanged" />
<xc:xcLabel ID="lblRequired" runat="server" />
