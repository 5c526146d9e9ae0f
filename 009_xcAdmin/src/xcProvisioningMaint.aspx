<%@ Page Language="C#" Inherits="xcAdmin.xcProvisioningMaint" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<asp:UpdatePanel ID="updTemplateMgr" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<xc:xcMultiView ID="mvProvisionTemplates" runat="server">
<xc:xcView ID="vwTemplateGrid" runat="server" />
<xc:xcView ID="vwTemplateEdit" runat="server" />
</xc:xcMultiView>
<xc:xcPanel ID="pnlTemplates" runat="server" />
<xc:xcLabel ID="lblProfileManagerDescrption" runat="server" />
<asp:UpdatePanel ID="updgrd" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcGrid ID="grdProvTemp" runat="server" OnNeedDataSource="grdProvTemp_NeedDataSource" OnSortCommand="grdProvTemp_SortCommand" OnPageSizeChanged="grdProvTemp_PageSizeChanged" OnPageIndexChanged="grdProvTemp_PageIndexChanged" OnItemCommand="grdProvTemp_ItemCommand" />
<asp:UpdatePanel ID="updEdit" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblTemplateAction" runat="server" />
<xc:xcButton ID="btnOK" runat="server" OnClick="btnOK_Click" />
<xc:xcButton ID="btnCancel" runat="server" OnClick="btnCancel_Click" />
<xc:xcLabel ID="lblTemplateName" runat="server" />
<xc:xcTextBox ID="txtTempName" runat="server" />
<xc:xcLabel ID="lblEndUserName" runat="server" />
<xc:xcTextBox ID="txtEndUserName" runat="server" />
<xc:xcLabel ID="lblDescr" runat="server" />
<xc:xcTextBox ID="txtDescription" runat="server" />
<xc:xcLabel ID="lblEditTemplateType" runat="server" />
<xc:xcDropDownList ID="drpTemplateType" runat="server" OnSelectedIndexChanged="drpTemplateType_SelectedIndexChanged" />
<xc:xcLabel ID="lblBaseTemplate" runat="server" />
<telerik:RadioButtonList ID="radListNavigation" runat="server" OnSelectedIndexChanged="radListNavigation_SelectedIndexChanged" />
<asp:UpdatePanel ID="updLists" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcListBox ID="lstSPTemplates" runat="server" />
<xc:xcLabel ID="lblcusttempinfo" runat="server" />
<telerik:RadButton ID="btnAddCustTemplate" runat="server" />
<xc:xcPanel ID="pnlAdditionalSettings" runat="server" />
<xc:xcLabel ID="lblHeader" runat="server" />
<xc:xcLabel ID="lblMasterPage" runat="server" />
<xc:xcDropDownList ID="drpMasterPage" runat="server" />
<xc:xcCheckBox ID="chkSetSCProp" runat="server" />
<xc:xcButton ID="btnSetSCProp" runat="server" />
<xc:xcCheckBox ID="chkSetSiteProp" runat="server" />
<xc:xcButton ID="btnSetSiteProp" runat="server" />
<xc:xcCheckBox ID="chkSetListProp" runat="server" />
<xc:xcButton ID="btnSetListProp" runat="server" />
<xc:xcLabel ID="lblselect" runat="server" />
<telerik:RadButton ID="lnkGoToList" runat="server" />
<telerik:RadAjaxPanel ID="RadAjaxPanel2" runat="server" />
<xc:xcListBox ID="lstAvailablePolicies" runat="server" />
<xc:xcListBox ID="lstAssignedPolicies" runat="server" />
</asp:Content>
