<%@ Control Language="C#" Inherits="xcAdmin.xcDQLiteralQuestion" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<xc:xcLabel ID="dqQuestion" runat="server" />
<xc:xcLabel ID="lblMessage" runat="server" />
<xc:xcLabel ID="lblRequired" runat="server" />
