<%@ Page Language="C#" Inherits="xcAdmin.xcSearch" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="pnlPrompts" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:Table ID="tblPrompts" runat="server" />
<xc:xcLabel ID="lblAdvancedSettings1" runat="server" />
<asp:Table ID="tblAdvPrompts" runat="server" />
<uc:PeopleEditorControl ID="Users" runat="server" />
<asp:UpdatePanel ID="upCriteria" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="XcPanel1" runat="server" />
<xc:xcLabel ID="lblSName" runat="server" />
<xc:xcTextBox ID="txtNAME" runat="server" />
<xc:xcLabel ID="lblCreated" runat="server" />
<xc:xcDropDownList ID="drpCreatedOp" runat="server" />
<xc:xcDatePicker ID="dtCREATED" runat="server" />
<xc:xcLabel ID="lblURL" runat="server" />
<xc:xcTextBox ID="txtURL" runat="server" />
<xc:xcLabel ID="lblModified" runat="server" />
<xc:xcDropDownList ID="drpModifiedOp" runat="server" />
<xc:xcDatePicker ID="dtMODIFIED" runat="server" />
<xc:xcLabel ID="lblTemplate" runat="server" />
<xc:xcDropDownList ID="drpUsedOrNotTemplate" runat="server" />
<xc:xcDropDownList ID="drpTEMPLATE" runat="server" />
<xc:xcLabel ID="lblPages" runat="server" />
<xc:xcDropDownList ID="drpPagesOp" runat="server" />
<xc:xcTextBox ID="txtPAGES" runat="server" />
<xc:xcLabel ID="lblWebParts" runat="server" />
<xc:xcDropDownList ID="drpUsedOrNotWebParts" runat="server" />
<xc:xcDropDownList ID="drpWEBPARTS" runat="server" />
<xc:xcLabel ID="lblStorage" runat="server" />
<xc:xcDropDownList ID="drpSizeOp" runat="server" />
<xc:xcTextBox ID="txtSIZE" runat="server" />
<xc:xcLabel ID="lblMasterPage" runat="server" />
<xc:xcDropDownList ID="drpUsedOrNotMasterPage" runat="server" />
<xc:xcDropDownList ID="drpMASTERPAGE" runat="server" />
<xc:xcLabel ID="lblQuota" runat="server" />
<xc:xcDropDownList ID="drpQuotaOp" runat="server" />
<xc:xcTextBox ID="txtQUOTA" runat="server" />
<xc:xcLabel ID="lblTheme" runat="server" />
<xc:xcDropDownList ID="drpUsedOrNotTheme" runat="server" />
<xc:xcDropDownList ID="drpTHEME" runat="server" />
<xc:xcLabel ID="lblPQuota" runat="server" />
<xc:xcDropDownList ID="drpPQuotaOp" runat="server" />
<xc:xcTextBox ID="txtPQUOTA" runat="server" />
<xc:xcLabel ID="lblSecurity" runat="server" />
<xc:xcRadioButton ID="rbAny" runat="server" />
<xc:xcRadioButton ID="rbInherited" runat="server" />
<xc:xcRadioButton ID="rbUnique" runat="server" />
<xc:xcLabel ID="lblUser" runat="server" />
<xc:xcPanel ID="pnlPicker" runat="server" />
<uc:PeopleEditorControl ID="ctrlPeopleEditor" runat="server" />
<xc:xcLabel ID="lblPermission" runat="server" />
<xc:xcDropDownList ID="drpPERM" runat="server" />
<xc:xcLabel ID="lblCustomProperties" runat="server" />
<asp:PlaceHolder ID="CustomPropertiesPlaceHolder" runat="server" />
</asp:Content>
