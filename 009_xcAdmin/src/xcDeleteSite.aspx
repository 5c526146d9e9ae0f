<%@ Page Language="C#" Inherits="xcAdmin.xcDeleteSite" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<xc:xcCheckBox ID="xcCbBackUp" runat="server" OnCheckedChanged="xcCbBackUp_OnCheckedChanged" />
<xc:xcLabel ID="xclblBackup" runat="server" />
<xc:xcLabel ID="lblIncludeSec" runat="server" />
<xc:xcDropDownList ID="ddlIncSec" runat="server" />
<xc:xcLabel ID="lblCompr" runat="server" />
<xc:xcCheckBox ID="cbCompr" runat="server" />
<xc:xcLabel ID="lblPath" runat="server" />
<xc:xcTextBox ID="xcTxtPath" runat="server" />
<xc:xcLabel ID="xcLabelArchive" runat="server" />
<xc:xcHyperLink ID="lnkHelpDS" runat="server" />
</asp:Content>
