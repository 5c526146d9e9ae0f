<%@ Page Language="C#" Inherits="xcAdmin.xcSetColumnMetadataO365" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="xcCPTaxonomyPicker" Src="~/UserControls/xcCPTaxonomyPicker.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<xc:xcRadioButton ID="rbMetadata" runat="server" />
<xc:xcRadioButton ID="rbText" runat="server" />
<xc:xcRadioButton ID="rbNumeric" runat="server" />
<xc:xcTextBox ID="filterType" runat="server" />
<xc:xcButton ID="btnGetTypes" runat="server" />
<xc:xcDropDownList ID="typeDropDown" runat="server" />
<xc:xcDropDownList ID="columnDropDown" runat="server" />
<xc:xcCheckBox ID="cbOverwrite" runat="server" OnCheckedChanged="cbOverwrite_OnCheckedChanged" />
<xc:xcCheckBox ID="cbAppend" runat="server" />
<xc:xcTextBox ID="valueText" runat="server" />
<uc:xcCPTaxonomyPicker ID="taxonomyControl" runat="server" />
<asp:PlaceHolder ID="taxPickerPlaceHolder" runat="server" />
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcTitleBox ID="tbType" runat="server" />
<asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcTitleBox ID="tbSelectColumn" runat="server" />
<asp:UpdatePanel ID="UpdatePanel3" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcTitleBox ID="tbValue" runat="server" />
</asp:Content>
