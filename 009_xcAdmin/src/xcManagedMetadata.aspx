<%@ Page Language="C#" Inherits="xcAdmin.xcManagedMetadata" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="xcCPTaxonomyPicker" Src="~/UserControls/xcCPTaxonomyPicker.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<xc:xcTextBox ID="filterType" runat="server" />
<xc:xcButton ID="btnGetTypes" runat="server" />
<xc:xcDropDownList ID="typeDropDown" runat="server" />
<xc:xcDropDownList ID="columnDropDown" runat="server" />
<xc:xcTextBox ID="txtRename" runat="server" />
<xc:xcDropDownList ID="MMDDropDown" runat="server" />
<uc:xcCPTaxonomyPicker ID="taxCPControlWrapper" runat="server" />
<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcTitleBox ID="tbSelectColumn" runat="server" />
<asp:UpdatePanel ID="UpdatePanel2" runat="server"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcTitleBox ID="tbProperties" runat="server" />
<xc:xcTitleBox ID="tbOptions" runat="server" />
</asp:Content>
