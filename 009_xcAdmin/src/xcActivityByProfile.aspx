<%@ Page Language="C#" Inherits="xcAdmin.xcActivityByProfile" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="pnlPrompts" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:Table ID="tblPrompts" runat="server" />
<xc:xcLabel ID="lblAdvancedSettings1" runat="server" />
<asp:Table ID="tblAdvPrompts" runat="server" />
<uc:PeopleEditorControl ID="Users" runat="server" />
<asp:UpdatePanel ID="upCriteria" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblStartDate" runat="server" />
<xc:xcLabel ID="lblEndDate" runat="server" />
<xc:xcDatePicker ID="dtStartDate" runat="server" />
<xc:xcDatePicker ID="dtEndDate" runat="server" />
<xc:xcLabel ID="XcLabelRangeDate" runat="server" />
<xc:xcLabel ID="lblProfile" runat="server" />
<xc:xcDropDownList ID="XcDropDownList1" runat="server" />
<xc:xcCheckBox ID="cboxExapand" runat="server" />
<xc:xcLabel ID="lblExpand" runat="server" />
</asp:Content>
