<%@ Page Language="C#" Inherits="xcAdmin.xcFeatureMgr" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updMain" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<xc:xcRadioButton ID="rbActivate" runat="server" />
<xc:xcRadioButton ID="rdDeactivate" runat="server" />
<xc:xcCheckBox ID="chckHidden" runat="server" OnCheckedChanged="chckHidden_OnChange" />
<xc:xcCheckBox ID="chckForce" runat="server" />
<xc:xcGrid ID="grdFeatures" runat="server" />
</asp:Content>
