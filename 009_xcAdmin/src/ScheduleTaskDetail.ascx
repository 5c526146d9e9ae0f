<%@ Control Language="C#" Inherits="xcAdmin.ScheduleTaskDetail" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:UpdatePanel ID="updSchedOnly" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="SchedStuff" runat="server" />
<xc:xcLabel ID="lblScheduleDetails" runat="server" />
<xc:xcLabel ID="lblStart" runat="server" />
<xc:xcDateTimePicker ID="dtStart" runat="server" />
<xc:xcCheckBox ID="cbActive" runat="server" />
<xc:xcCheckBox ID="cbRecurring" runat="server" />
<xc:xcLabel ID="lblInterval" runat="server" />
<xc:xcNumericTextBox ID="txtInterval" runat="server" />
<xc:xcDropDownList ID="ddIntervalType" runat="server" />
<xc:xcCheckBox ID="cbExpire" runat="server" />
<xc:xcDateTimePicker ID="dtEnd" runat="server" />
<xc:xcCheckBox ID="cbRepeat" runat="server" />
<xc:xcDropDownList ID="comboRepeat" runat="server" />
<xc:xcLabel ID="lblDurarionRepeat" runat="server" />
<xc:xcDropDownList ID="comboDurarionRepeat" runat="server" />
<asp:UpdatePanel ID="updButtons" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcButton ID="btnUpdate" runat="server" OnClick="btnUpdate_Click" />
