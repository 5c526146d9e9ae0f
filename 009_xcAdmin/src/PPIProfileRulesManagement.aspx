<%@ Page Language="C#" Inherits="xcAdmin.PPIProfileRulesManagement" MasterPageFile="~/xcAdmin.Master" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="PIIProfileRulesMgmt" Src="~/UserControls/PIIProfileRulesMgmt.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updbtns" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadAjaxManager ID="RadAjaxManager" runat="server" />
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadWindow ID="window1" runat="server" />
<uc:PIIProfileRulesMgmt ID="profileRules" runat="server" />
</asp:Content>
