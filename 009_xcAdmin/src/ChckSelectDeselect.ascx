<%@ Control Language="C#" Inherits="xcAdmin.ChckSelectDeselect" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<xc:xcPanel ID="pnlAll" runat="server" />
<xc:xcButton ID="btnSelectAll" runat="server" OnClick="btnSelectAll_Click" />
<xc:xcButton ID="btnDeselectAll" runat="server" OnClick="btnDeselectAll_Click" />
