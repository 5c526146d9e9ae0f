<%@ Page Language="C#" Inherits="xcAdmin.CPSiteProvisioning" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<asp:UpdatePanel ID="updTemplateMgr" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<xc:xcMultiView ID="mvProvisionRequest" runat="server">
<xc:xcView ID="vwProvisionTemplates" runat="server" />
<xc:xcView ID="vwProvisionEntry" runat="server" />
</xc:xcMultiView>
<xc:xcLabel ID="lblChooseOne" runat="server" />
<xc:xcLabel ID="SitesProfilesLabel" runat="server" />
<telerik:RadTileList ID="rtlSubSites" runat="server" OnTileClick="rtlSubSites_TileClick" />
<xc:xcLabel ID="CollectionsProfilesLabel" runat="server" />
<telerik:RadTileList ID="rtlSiteCollections" runat="server" OnTileClick="rtlSiteCollections_TileClick" />
<asp:UpdatePanel ID="updEdit" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="ProvLevelLabel" runat="server" />
<xc:xcLabel ID="RequestLabel" runat="server" />
<xc:xcLabel ID="lblConfirmation" runat="server" />
<xc:xcLabel ID="lblWarning" runat="server" />
<xc:xcLabel ID="TitleLabel" runat="server" />
<xc:xcLabel ID="TitleSubLabel" runat="server" />
<xc:xcTextBox ID="txtScopeName" runat="server" />
<xc:xcLabel ID="DescriptionLabel" runat="server" />
<xc:xcLabel ID="DescriptionSubLabel" runat="server" />
<xc:xcTextBox ID="txtDescription" runat="server" />
<xc:xcLabel ID="UrlLabel" runat="server" />
<xc:xcLabel ID="UrlSiteCollectionSubLevel" runat="server" />
<xc:xcLabel ID="lblTetantUrl" runat="server" />
<xc:xcTextBox ID="txtWAPUrl" runat="server" />
<table><tr runat="server" id="PrimAdminNameRow"></tr></table>
<xc:xcLabel ID="PrimAdminName" runat="server" />
<xc:xcLabel ID="PrimAdminNameSub" runat="server" />
<xc:xcTextBox ID="txtPrimAdminName" runat="server" />
<table><tr runat="server" id="PrimAdminEmailRow"></tr></table>
<xc:xcLabel ID="PrimAdminEmailLabel" runat="server" />
<xc:xcTextBox ID="txtPrimAdminEmail" runat="server" />
<table><tr runat="server" id="SecAdminNameRow"></tr></table>
<xc:xcLabel ID="SecAdminNameLabel" runat="server" />
<xc:xcLabel ID="SecAdminNameSubLabel" runat="server" />
<xc:xcTextBox ID="txtSecAdminName" runat="server" />
<xc:xcLabel ID="RequesterNameLabel" runat="server" />
<xc:xcLabel ID="RequesterNameValue" runat="server" />
<xc:xcLabel ID="RequesterEmailLabel" runat="server" />
<xc:xcLabel ID="RequesterEmailSubLabel" runat="server" />
<xc:xcTextBox ID="txtRequesterEmail" runat="server" />
<xc:xcButton ID="btnBack" runat="server" />
<xc:xcButton ID="btnClearScreen" runat="server" />
<xc:xcButton ID="btnCloseWindow" runat="server" />
<xc:xcButton ID="btnSubmit" runat="server" />
</asp:Content>
