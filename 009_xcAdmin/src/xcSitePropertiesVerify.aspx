<%@ Page Language="C#" Inherits="xcAdmin.xcSitePropertiesVerify" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server"></head>
<body>
<form runat="server" id="form1">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<asp:UpdatePanel ID="updStatus" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<xc:xcLabel ID="lblStatus" runat="server" />
<xc:xcLabel ID="lblVerifychanges" runat="server" />
<xc:xcLabel ID="lblSitePropertyChange" runat="server" />
<xc:xcGrid ID="grdSiteProperties" runat="server" OnItemDataBound="grdSiteProperties_ItemDataBound1" />
<xc:xcLabel ID="lblSizeLimitMsg" runat="server" />
<xc:xcButton ID="xcOK" runat="server" OnClick="xcOK_Click" />
<xc:xcButton ID="xcCancel" runat="server" OnClick="xcCancel_Click" />
</form>
</body>
</html>
