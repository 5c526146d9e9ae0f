<%@ Page Language="C#" Inherits="xcAdmin.xcControlPointDatabaseRecovery" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="udpRecovery" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<xc:xcLabel ID="lblCurrent" runat="server" />
<xc:xcLabel ID="lblOld" runat="server" />
<xc:xcDropDownList ID="ddCurrentFarm" runat="server" OnSelectedIndexChanged="ddCurrentFarm_SelectedIndexChanged" />
<xc:xcDropDownList ID="ddOldFarm" runat="server" OnSelectedIndexChanged="ddOldFarm_SelectedIndexChanged" />
<xc:xcGrid ID="xcRecoveryGrid" runat="server" OnItemDataBound="xcRecoveryGrid_ItemDataBound" />
</asp:Content>
