<%@ Page Language="C#" Inherits="xcAdmin.GDPRDashboard" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<telerik:RadContentTemplateTile ID="Tile1" runat="server" />
<xc:xcLabel ID="lblTileCaption1" runat="server" />
<telerik:RadContentTemplateTile ID="Tile2" runat="server" />
<xc:xcLabel ID="lblTileCaption2" runat="server" />
<telerik:RadContentTemplateTile ID="Tile3" runat="server" />
<xc:xcLabel ID="lblTileCaption3" runat="server" />
<telerik:RadContentTemplateTile ID="Tile4" runat="server" />
<xc:xcLabel ID="lblTileCaption4" runat="server" />
<telerik:RadHtmlChart ID="SensitiveObjectScan" runat="server" />
<telerik:RadHtmlChart ID="SensitiveDonutChart" runat="server" />
<asp:Label ID="lblDonutHole" runat="server" />
<xc:xcLabel ID="lblManageGovPolicyTitle" runat="server" />
<xc:xcHyperLink ID="lnkHelp" runat="server" />
<asp:UpdatePanel ID="updWizardPolicy" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcGrid ID="grdGovPolicy" runat="server" OnNeedDataSource="grdGovPolicy_NeedDataSource" OnSortCommand="grdGovPolicy_SortCommand" />
</asp:Content>
