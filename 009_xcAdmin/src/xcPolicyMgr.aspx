<%@ Page Language="C#" Inherits="xcAdmin.xcPolicyMgr" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updMain1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updMain" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<xc:xcLabel ID="xclblPolicyNameContains" runat="server" />
<xc:xcTextBox ID="txtPolicyName" runat="server" />
<xc:xcLabel ID="xcLblRules" runat="server" />
<xc:xcDropDownList ID="ddlRules" runat="server" />
<asp:PlaceHolder ID="PlaceHolder1" runat="server" />
<xc:xcLabel ID="lblPOwner" runat="server" />
<uc:PeopleEditorControl ID="OwnerPicker" runat="server" />
<xc:xcButton ID="btnSelectAll" runat="server" />
<xc:xcButton ID="btnRefresh" runat="server" />
<xc:xcButton ID="btnDeleteSelected" runat="server" />
<xc:xcCheckBox ID="cbActiveOnly" runat="server" />
<xc:xcButton ID="btnRgSelected" runat="server" OnClick="btnRgSelected_OnClick" />
<xc:xcButton ID="btnRgAll" runat="server" OnClick="btnRgAll_OnClick" />
<asp:ImageButton ID="btnInfoRegister" runat="server" OnClick="btnInfoRegister_Click" />
<xc:xcGrid ID="grdPolicyList" runat="server" OnItemCreated="grdPolicyList_ItemCreated" />
</asp:Content>
