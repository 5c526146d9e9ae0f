<%@ Control Language="C#" Inherits="xcAdmin.xcDQDateTimeQuestion" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:UpdatePanel ID="updUC" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="dqQuestion" runat="server" />
<xc:xcDateTimePicker ID="dqAnswer" runat="server" OnSelectedDateChanged="dqAnswer_SelectedDateChanged" />
<xc:xcLabel ID="lblRequired" runat="server" />
