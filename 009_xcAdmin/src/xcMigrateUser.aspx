<%@ Page Language="C#" Inherits="xcAdmin.xcMigrateUser" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updMain" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblUsersToMigrate" runat="server" />
<uc:PeopleEditorControl ID="ctrlUsersToMigrate" runat="server" />
<xc:xcLabel ID="lblMigrateTo" runat="server" />
<uc:PeopleEditorControl ID="ctrlMigrateTo" runat="server" />
<xc:xcLabel ID="lblExclude" runat="server" />
<uc:PeopleEditorControl ID="ctrlExcludeUsers" runat="server" />
<xc:xcCheckBox ID="cbRemoveTargetPerm" runat="server" />
<asp:ImageButton ID="imgRemoveTargetPerm" runat="server" OnClick="imgRemoveTargetPerm_Click" />
<xc:xcCheckBox ID="cbVerifySid" runat="server" />
<xc:xcCheckBox ID="cbProcessADGroups" runat="server" />
</asp:Content>
