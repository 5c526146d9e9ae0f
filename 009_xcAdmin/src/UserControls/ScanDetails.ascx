<%@ Control Language="C#" Inherits="xcAdmin.UserControls.ScanDetails" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<xc:xcLabel ID="txtScanName" runat="server" />
<xc:xcLabel ID="txtScanDescription" runat="server" />
<xc:xcLabel ID="txtPassed" runat="server" />
<xc:xcLabel ID="txtClassify" runat="server" />
<xc:xcLabel ID="txtSevere" runat="server" />
<xc:xcLabel ID="txtModerate" runat="server" />
<xc:xcLabel ID="txtMild" runat="server" />
<xc:xcLabel ID="txtDuration" runat="server" />
<xc:xcLabel ID="txtAvgTime" runat="server" />
<xc:xcLabel ID="txtScanDate" runat="server" />
<xc:xcLabel ID="txtSubmitted" runat="server" />
<xc:xcLabel ID="txtIntercepted" runat="server" />
<telerik:RadHtmlChart ID="PieChart1" runat="server" />
<xc:xcLabel ID="XcLabel4" runat="server" />
<xc:xcLabel ID="XcLabel5" runat="server" />
<xc:xcLabel ID="XcLabel6" runat="server" />
<xc:xcLabel ID="XcLabel7" runat="server" />
<xc:xcLabel ID="XcLabel8" runat="server" />
<xc:xcLabel ID="XcLabel10" runat="server" />
<xc:xcLabel ID="XcLabel14" runat="server" />
<xc:xcLabel ID="XcLabel13" runat="server" />
<xc:xcLabel ID="XcLabel3" runat="server" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<xc:xcLabel ID="XcLabel9" runat="server" />
<xc:xcLabel ID="XcLabel12" runat="server" />
<xc:xcLabel ID="XcLabel11" runat="server" />
<xc:xcButton ID="btnManageQuarantine" runat="server" />
<xc:xcButton ID="btnDetailReport" runat="server" />
<xc:xcButton ID="btnComplianceActions" runat="server" />
<xc:xcDropDownList ID="RulesNamesDropDown" runat="server" />
<asp:UpdatePanel ID="upd1" runat="server"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="XcPanel2" runat="server" />
<xc:xcPanel ID="XcPanel1" runat="server" />
<xc:xcLabel ID="XcLabel17" runat="server" />
<xc:xcLabel ID="XcLabel18" runat="server" />
<xc:xcLabel ID="XcLabel16" runat="server" />
<xc:xcLabel ID="XcLabel15" runat="server" />
<xc:xcButton ID="btnComplianceActions2" runat="server" />
<xc:xcPanel ID="XcPanel4" runat="server" />
<xc:xcPanel ID="XcPanel3" runat="server" />
<xc:xcLabel ID="lblJobName" runat="server" />
<xc:xcLabel ID="lblJobDescription" runat="server" />
<xc:xcLabel ID="lblFileName" runat="server" />
