<%@ Control Language="C#" Inherits="xcAdmin.UserControls.xcTriStateControl" %>
<asp:Repeater ID="rpt" runat="server" />
