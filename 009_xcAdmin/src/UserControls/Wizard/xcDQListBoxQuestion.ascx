<%@ Control Language="C#" Inherits="xcAdmin.xcDQListBoxQuestion" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:UpdatePanel ID="updUC" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="dqQuestion" runat="server" />
<telerik:RadioButtonList ID="dqAnswer" runat="server" OnSelectedIndexChanged="dqAnswer_SelectedIndexChanged" />
<xc:xcLabel ID="lblRequired" runat="server" />
