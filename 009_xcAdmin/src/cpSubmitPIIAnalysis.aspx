<%@ Page Language="C#" Inherits="xcAdmin.cpSubmitPIIAnalysis" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<xc:xcTextBox ID="txtScanName" runat="server" />
<xc:xcTextBox ID="txtScanDescription" runat="server" />
<xc:xcCheckBox ID="chckResubmit" runat="server" />
<xc:xcListBox ID="lstFileFormat" runat="server" />
<xc:xcGrid ID="grdAnalysis" runat="server" />
<xc:xcButton ID="btnCPPolicy" runat="server" OnClick="btnCPPolicy_Click" />
<xc:xcCheckBox ID="chckAttachments" runat="server" />
<xc:xcLabel ID="lblScanContent" runat="server" />
<xc:xcLabel ID="lblsubmissionName" runat="server" />
<asp:UpdatePanel ID="UpdatePanelA" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblScanDescription" runat="server" />
<xc:xcLabel ID="lblSelectProfile" runat="server" />
<xc:xcDropDownList ID="drpProfileValue" runat="server" />
<xc:xcPanel ID="pnlTempLicense" runat="server" />
<xc:xcLabel ID="lblTempLicense" runat="server" />
<xc:xcLabel ID="lblCPPolicy" runat="server" />
<asp:UpdatePanel ID="UpdatePanelPolicy" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblFileFormat" runat="server" />
<asp:UpdatePanel ID="updGridPanel" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblNextScan" runat="server" />
<xc:xcLabel ID="lblNextScanDate" runat="server" />
</asp:Content>
