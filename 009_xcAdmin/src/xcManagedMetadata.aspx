<%@ Page Language="C#" Inherits="xcAdmin.xcManagedMetadata" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="xcCPTaxonomyPicker" Src="~/UserControls/xcCPTaxonomyPicker.ascx" %>
<%@ Register TagPrefix="uc" TagName="xcTaxonomyTree" Src="~/UserControls/xcTaxonomyTree.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcTitleBox ID="tbSelectColumn" runat="server"><ItemTemplate>
<xc:xcTextBox ID="filterType" runat="server" />
<xc:xcButton ID="btnGetTypes" runat="server" />
<xc:xcDropDownList ID="typeDropDown" runat="server" />
<xc:xcDropDownList ID="columnDropDown" runat="server" />
<xc:xcTextBox ID="txtRename" runat="server" />
</ItemTemplate></xc:xcTitleBox>
<asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcTitleBox ID="tbProperties" runat="server"><ItemTemplate>
<xc:xcDropDownList ID="MMDDropDown" runat="server" />
<xc:xcLabel ID="lblDescription" runat="server" />
<xc:xcTextBox ID="txtDescription" runat="server" />
<xc:xcCheckBox ID="chkRequireInfo" runat="server" />
<xc:xcCheckBox ID="chkEnforceUnique" runat="server" />
<xc:xcCheckBox ID="chkAdd2AllCts" runat="server" />
<xc:xcCheckBox ID="chkAdd2DView" runat="server" />
<xc:xcCheckBox ID="chkMultipleVal" runat="server" />
<xc:xcCheckBox ID="chkFillin" runat="server" />
<xc:xcLabel ID="lblMMDTerm" runat="server" />
<uc:xcCPTaxonomyPicker ID="taxonomyPickerCtrl" runat="server" />
<xc:xcLabel ID="lblTermset" runat="server" />
<uc:xcTaxonomyTree ID="taxtreeMMDTermset" runat="server" />
<xc:xcRadioButton ID="rbDisplayTerm" runat="server" />
<xc:xcRadioButton ID="rbDisplayPath" runat="server" />
</ItemTemplate></xc:xcTitleBox>
<xc:xcTitleBox ID="tbOptions" runat="server"><ItemTemplate>
<xc:xcCheckBox ID="chkOverwrite" runat="server" />
<xc:xcCheckBox ID="chkAppend" runat="server" />
<xc:xcRadioButton ID="rbDefaultTerm" runat="server" />
<xc:xcRadioButton ID="rbBlank" runat="server" />
<xc:xcRadioButton ID="rbSkipIt" runat="server" />
</ItemTemplate></xc:xcTitleBox>
</asp:Content>
