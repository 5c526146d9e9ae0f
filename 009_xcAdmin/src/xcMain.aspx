<%@ Page Language="C#" Inherits="xcAdmin.xcMain" MasterPageFile="~/xcAdminMaster.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="QuickSearch" Src="~/QuickSearch.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderWorkArea" runat="server">
<asp:UpdatePanel ID="updHidden" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<asp:UpdatePanel ID="upMenu" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="upTools" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updFavorites" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadSplitter ID="RadSplitter2" runat="server" />
<telerik:RadPane ID="rpHeader" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<telerik:RadPane ID="rpCPNavLayout" runat="server" />
<telerik:RadSplitter ID="RadSplitter3" runat="server" />
<telerik:RadPane ID="rpCPNavMenus" runat="server" />
<asp:UpdatePanel ID="updWhatToDo" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblDashboardTab" runat="server" />
<xc:xcLabel ID="lblHierarchyTab" runat="server" />
<xc:xcLabel ID="lblManageTab" runat="server" />
<xc:xcLabel ID="lblFavoritesTab" runat="server" />
<xc:xcLabel ID="lblSearchTab" runat="server" />
<telerik:RadPane ID="rpSiteAdmin" runat="server" />
<asp:UpdatePanel ID="updMenu" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadMenu ID="SelectionMenu" runat="server" />
<telerik:RadPane ID="RadFooterPane" runat="server" />
<table><tr runat="server" id="hideAvailableFarmsLabelForInvalidLicense"></tr></table>
<xc:xcLabel ID="lblFarms" runat="server" />
<table><tr runat="server" id="hideAvailableFarmsDopdownForInvalidLicense"></tr></table>
<asp:UpdatePanel ID="updFarms" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcDropDownList ID="drpFarms" runat="server" />
<table><tr runat="server" id="licenseLinktr"></tr></table>
<telerik:RadButton ID="lnkLicensePage" runat="server" />
<table><tr runat="server" id="hideHelpTabForInvalidLicense"></tr></table>
<telerik:RadButton ID="lnkHelp" runat="server" />
<table><tr runat="server" id="hideAboutTabForInvalidLicense"><td runat="server" id="tdSearch"></td></tr></table>
<telerik:RadButton ID="lnkAboutPage" runat="server" />
<xc:xcLabel ID="XcLabel3" runat="server" />
<asp:UpdatePanel ID="updDashboard" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlDashboard" runat="server" />
<xc:xcTreeView ID="tvDashboard" runat="server" />
<telerik:RadTreeViewContextMenu ID="RadTreeViewContextMenu1" runat="server" />
<telerik:RadTreeViewContextMenu ID="RadTreeViewContextMenu2" runat="server" />
<telerik:RadTreeViewContextMenu ID="RadTreeViewContextMenu3" runat="server" />
<telerik:RadTreeViewContextMenu ID="RadTreeViewContextMenu4" runat="server" />
<telerik:RadTreeViewContextMenu ID="RadTreeViewContextMenu5" runat="server" />
<telerik:RadTreeViewContextMenu ID="RadTreeViewContextMenu6" runat="server" />
<telerik:RadTreeViewContextMenu ID="RadTreeViewContextMenu7" runat="server" />
<telerik:RadTreeViewContextMenu ID="RadTreeViewContextMenu8" runat="server" />
<xc:xcLabel ID="lblFarmMgmt" runat="server" />
<xc:xcPanel ID="pnlFarmTree" runat="server" />
<xc:xcTreeView ID="trMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="EmptyMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="FARMCMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="WAPCMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="SITECMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="WEBCMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="ONEDRIVECMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="ONEDRIVEFOLDERCMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="LISTCMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="GROUPCMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="USERCMenu" runat="server" />
<xc:xcLabel ID="lblTools" runat="server" />
<xc:xcPanel ID="pnlToolsTree" runat="server" />
<xc:xcTreeView ID="trTools" runat="server" />
<xc:xcLabel ID="lblFavorites" runat="server" />
<xc:xcPanel ID="pnlFavTree" runat="server" />
<xc:xcTreeView ID="trFav" runat="server" />
<telerik:RadTreeViewContextMenu ID="EmptyMenu1" runat="server" />
<telerik:RadTreeViewContextMenu ID="FARMFMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="WAPFMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="SITEFMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="WEBFMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="LISTFMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="GROUPFMenu" runat="server" />
<telerik:RadTreeViewContextMenu ID="USERFMenu" runat="server" />
<xc:xcLabel ID="lblSimpleSearchTerms" runat="server" />
<xc:xcTextBox ID="txtSearch" runat="server" />
<xc:xcHyperLink ID="lnkSearch" runat="server" />
<xc:xcHyperLink ID="lnkAdvanced" runat="server" />
<xc:xcLabel ID="lblQSearch" runat="server" />
<xc:xcPanel ID="pnlQSearchUC" runat="server" />
<uc:QuickSearch ID="QuickSearchUC" runat="server" />
<telerik:RadSplitter ID="rsWorkAreaContainer" runat="server" />
<telerik:RadPane ID="rpTopPane" runat="server" />
<asp:PlaceHolder ID="LogAsAnotherPlaceHolder" runat="server" />
<xc:xcDropDownList ID="ddLogAsAnother" runat="server" />
<asp:UpdatePanel ID="updWarning" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblWarning" runat="server" />
<xc:xcPanel ID="pnlMinimize" runat="server" />
<xc:xcHyperLink ID="lnkOpen" runat="server" />
<telerik:RadPane ID="rpBottomPane" runat="server" />
<telerik:RadSplitter ID="rpWorkContainer" runat="server" />
<telerik:RadPane ID="RadPaneWork" runat="server" />
<telerik:RadPane ID="RadPane1" runat="server" />
<asp:HiddenField ID="HiddenField1" runat="server" />
<asp:HiddenField ID="hfLastLink" runat="server" />
<asp:HiddenField ID="hfShowPane" runat="server" />
<asp:HiddenField ID="hfHidePane" runat="server" />
<asp:HiddenField ID="hfShow" runat="server" />
<asp:HiddenField ID="hfHide" runat="server" />
<asp:HiddenField ID="hfLoading" runat="server" />
<asp:HiddenField ID="hfID" runat="server" />
</asp:Content>
