<%@ Control Language="C#" Inherits="xcAdmin.SPAlertMaint" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<asp:UpdatePanel ID="UpdPnlRBs" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcDateTimePicker ID="dtAlert" runat="server" />
<xc:xcDropDownList ID="ddFrequency" runat="server" />
<xc:xcDropDownList ID="ddDay" runat="server" />
<xc:xcDropDownList ID="ddHour" runat="server" />
<xc:xcRadioButton ID="rbAnyChange" runat="server" />
<xc:xcRadioButton ID="rbAnything" runat="server" />
<xc:xcRadioButton ID="rbAlerts1" runat="server" />
<xc:xcRadioButton ID="rbAlerts2" runat="server" />
<xc:xcRadioButton ID="rbAlerts3" runat="server" />
<xc:xcRadioButton ID="rbAlerts4" runat="server" />
<xc:xcRadioButton ID="rbAlerts5" runat="server" />
<xc:xcRadioButton ID="rbAlerts6" runat="server" />
<xc:xcRadioButton ID="rbAlerts7" runat="server" />
<xc:xcRadioButton ID="rbAlerts8" runat="server" />
<xc:xcRadioButton ID="rbAlertsView" runat="server" />
<asp:UpdatePanel ID="updAlert" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcDropDownList ID="ddEventTypes" runat="server" />
<xc:xcDropDownList ID="ddAlertType" runat="server" />
<xc:xcTextBox ID="txtAlertTitle" runat="server" />
<uc:PeopleEditorControl ID="pckUsers" runat="server" />
<xc:xcLabel ID="lblEventType" runat="server" />
<asp:UpdatePanel ID="updRow2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadTimePicker ID="rtpTime" runat="server" />
<xc:xcPanel ID="pnlAll" runat="server" />
<xc:xcLabel ID="lblAlertTitle" runat="server" />
<xc:xcLabel ID="lblAlertType" runat="server" />
<xc:xcLabel ID="lblFrequency" runat="server" />
<xc:xcLabel ID="lblAlertTime" runat="server" />
<xc:xcLabel ID="lblUsers" runat="server" />
<xc:xcLabel ID="lblFilter" runat="server" />
<xc:xcButton ID="btnUpdate" runat="server" />
<xc:xcButton ID="btnCancel" runat="server" />
<asp:HiddenField ID="hdSiteGuid" runat="server" />
<asp:HiddenField ID="hdWebGuid" runat="server" />
<asp:HiddenField ID="hdAlertGuid" runat="server" />
<asp:HiddenField ID="hdEventType" runat="server" />
<asp:HiddenField ID="hdFrequency" runat="server" />
<asp:HiddenField ID="hdAlertType" runat="server" />
<asp:HiddenField ID="hdAlertTime" runat="server" />
