<%@ Control Language="C#" Inherits="xcAdmin.xcDelayedDelete" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:PlaceHolder ID="phDeleteSettings" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<xc:xcTextBox ID="txtDeleteDays" runat="server" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<xc:xcCheckBox ID="chkBackup" runat="server" OnCheckedChanged="chkBackup_CheckedChanged" />
<xc:xcLabel ID="XcLabel3" runat="server" />
<xc:xcTextBox ID="txtBackupLoc" runat="server" />
<xc:xcLabel ID="xcLabelArchive" runat="server" />
<xc:xcHyperLink ID="lnkHelpDS" runat="server" />
