<%@ Page Language="C#" Inherits="xcAdmin.xcSaveSelections" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="TreeBuilder" Src="~/TreeBuilder.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<asp:UpdatePanel ID="updMain" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<xc:xcMultiView ID="mvSelections" runat="server">
<xc:xcView ID="vwSelectionGrid" runat="server" />
<xc:xcView ID="vwSelectionEdit" runat="server" />
</xc:xcMultiView>
<xc:xcPanel ID="pnlSelections" runat="server" />
<xc:xcLabel ID="lblSavedSelectionDescrption" runat="server" />
<asp:UpdatePanel ID="updSelectScope" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcGrid ID="grdReusableSelections" runat="server" OnNeedDataSource="grdReusableSelections_NeedDataSource" OnSortCommand="grdReusableSelections_SortCommand" OnItemCommand="grdReusableSelections_ItemCommand" OnPageSizeChanged="grdReusableSelections_PageSizeChanged" OnPageIndexChanged="grdReusableSelections_PageIndexChanged" OnSelectedIndexChanged="grdReusableSelections_SelectedIndexChanged" OnDeleteCommand="grdReusableSelections_DeleteCommand" />
<asp:UpdatePanel ID="updEdit" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcButton ID="btnSaveSelection" runat="server" OnClick="btnSaveSelection_Click" />
<xc:xcButton ID="btnCancelSaveSelection" runat="server" />
<xc:xcLabel ID="lblSelectName" runat="server" />
<xc:xcLabel ID="lblSelectDescription" runat="server" />
<xc:xcLabel ID="lblSelectionScope" runat="server" />
<xc:xcTextBox ID="txtSaveSelection" runat="server" />
<xc:xcTextBox ID="txtSelectionDescription" runat="server" />
<xc:xcRadioButton ID="rbPublic" runat="server" />
<xc:xcRadioButton ID="rbPrivate" runat="server" />
<xc:xcPanel ID="pnlPicker" runat="server" />
<uc:TreeBuilder ID="SaveSelectionTree" runat="server" />
</asp:Content>
