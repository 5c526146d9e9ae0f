<%@ Control Language="C#" Inherits="xcAdmin.SetAudit" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="ChckSelectDeselect" Src="~/ChckSelectDeselect.ascx" %>
<asp:UpdatePanel ID="updAuditOptions" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updAudit" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcRadioButton ID="rbNoAuditSet" runat="server" />
<xc:xcRadioButton ID="rbDisableAudit" runat="server" OnCheckedChanged="rbDisableAudit_CheckedChanged" />
<xc:xcRadioButton ID="rbEnableAudit" runat="server" OnCheckedChanged="rbEnableAudit_CheckedChanged" />
<xc:xcPanel ID="pnlEnableOption" runat="server" />
<xc:xcRadioButton ID="rbReset" runat="server" />
<xc:xcRadioButton ID="rbAdd" runat="server" />
<uc:ChckSelectDeselect ID="checkAudit1" runat="server" />
<xc:xcLabel ID="lblSites" runat="server" />
<xc:xcLabel ID="lblItems" runat="server" />
<xc:xcLabel ID="lblWorkflow" runat="server" />
<asp:Label ID="lblSiteCollectionsOnly" runat="server" />
<xc:xcCheckBox ID="chckEditU" runat="server" />
<xc:xcCheckBox ID="chckEditI" runat="server" />
<xc:xcCheckBox ID="chckSearch" runat="server" />
<xc:xcCheckBox ID="chckCheckInOut" runat="server" />
<xc:xcCheckBox ID="chckEditS" runat="server" />
<xc:xcCheckBox ID="chckCopyMove" runat="server" />
<xc:xcCheckBox ID="chckDeleteChild" runat="server" />
<xc:xcCheckBox ID="chckDeleteRestore" runat="server" />
<asp:Label ID="lblAllSharepointObjects" runat="server" />
<xc:xcCheckBox ID="chckView" runat="server" />
<xc:xcCheckBox ID="chckWF" runat="server" />
