<%@ Page Language="C#" Inherits="xcAdmin.xcViewCPLog" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadCodeBlock ID="radCodeBlock" runat="server" />
<telerik:RadAjaxLoadingPanel ID="radAjaxLoadingPanel" runat="server" />
<telerik:RadAjaxPanel ID="radAjaxPanel" runat="server" />
<xc:xcDropDownList ID="ddlLogTypes" runat="server" />
<xc:xcDropDownList ID="ddlIISSites" runat="server" />
<xc:xcDropDownList ID="ddlLogFiles" runat="server" />
<xc:xcButton ID="btnView" runat="server" />
<xc:xcButton ID="btnDownload" runat="server" />
<xc:xcLabel ID="lblForLogTypes" runat="server" />
<xc:xcLabel ID="lblForIISSites" runat="server" />
<xc:xcLabel ID="lblForLogFiles" runat="server" />
</asp:Content>
