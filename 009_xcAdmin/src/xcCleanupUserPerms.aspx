<%@ Page Language="C#" Inherits="xcAdmin.xcCleanupUserPerms" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updGrid" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<asp:UpdatePanel ID="UpdPanel" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblUsers" runat="server" />
<asp:UpdatePanel ID="updPPE" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<uc:PeopleEditorControl ID="ctrlUserPicker" runat="server" />
<asp:UpdatePanel ID="updView" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcButton ID="btnView" runat="server" />
<asp:UpdatePanel ID="updGetPerms" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:CheckBox ID="chkIncludeSPGroups" runat="server" OnCheckedChanged="chkIncludeSPGroups_Changed" />
<asp:CheckBox ID="chkIncludeADGroups" runat="server" OnCheckedChanged="chkIncludeADGroups_Changed" />
<xc:xcButton ID="btnGetPerms" runat="server" />
<xc:xcButton ID="btnGetPermsCancel" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<xc:xcGrid ID="grdPerms" runat="server" />
<xc:xcLabel ID="lblInfo" runat="server" />
<asp:Timer ID="TimerGetPerms" runat="server" />
</asp:Content>
