<%@ Page Language="C#" Inherits="xcAdmin.xcUserMgr" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="Selection1" Src="~/Selection1.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblLevelLeft" runat="server" />
<xc:xcLabel ID="lblLevel" runat="server" />
<xc:xcLabel ID="lblGrpSelection" runat="server" />
<uc:Selection1 ID="GrpSelection" runat="server" />
<asp:UpdatePanel ID="updPPL1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlPicker" runat="server" />
<asp:UpdatePanel ID="updDirectPerm" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblPermissions" runat="server" />
<xc:xcDropDownList ID="ddlPermissions" runat="server" />
<xc:xcPanel ID="pnlPropagate" runat="server" />
<xc:xcLabel ID="lblOptions" runat="server" />
<xc:xcCheckBox ID="chckLists" runat="server" OnCheckedChanged="chckLists_OnChange" />
<asp:UpdatePanel ID="updLists" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcCheckBox ID="chckItems" runat="server" />
<xc:xcLabel ID="lblUser" runat="server" />
<xc:xcLabel ID="lblUserCopyFrom" runat="server" />
<xc:xcLabel ID="lblSetUser" runat="server" />
<xc:xcLabel ID="lblSetUserGroup" runat="server" />
<uc:PeopleEditorControl ID="ctrlPeopleEditor" runat="server" />
<xc:xcLabel ID="xctxtDeleteNote" runat="server" />
<asp:UpdatePanel ID="updButtons" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcButton ID="btnView" runat="server" OnClick="btnView_Click" />
<xc:xcButton ID="btnViewUserReport" runat="server" />
<xc:xcCheckBox ID="chckDeleteProfile" runat="server" />
<xc:xcCheckBox ID="chckAlerts" runat="server" />
<xc:xcCheckBox ID="chkBackup" runat="server" />
<xc:xcCheckBox ID="chckDelMySites" runat="server" />
<xc:xcCheckBox ID="chkRemoveDirectPerms" runat="server" />
<xc:xcCheckBox ID="chkLeaveGroupPerms" runat="server" />
<xc:xcLabel ID="lblUserCopyTo" runat="server" />
<xc:xcCheckBox ID="chckReplicate" runat="server" OnCheckedChanged="chckReplicate_OnChange" />
<asp:UpdatePanel ID="updPPL2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlPickerD" runat="server" />
<uc:PeopleEditorControl ID="ctrlPeopleEditor2" runat="server" />
<xc:xcCheckBox ID="chckDeleteTarget" runat="server" />
</asp:Content>
