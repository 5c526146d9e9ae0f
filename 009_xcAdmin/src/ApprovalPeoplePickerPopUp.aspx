<%@ Page Language="C#" Inherits="xcAdmin.ApprovalPeoplePickerPopUp" MasterPageFile="~/xcAdmin.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:HiddenField ID="CallerHiddenField" runat="server" />
<asp:UpdatePanel ID="updbtns" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="ErrorLabel" runat="server" />
<uc:PeopleEditorControl ID="UsersGroupsPeoplePicker" runat="server" />
<xc:xcLabel ID="ActionLabel" runat="server" />
<xc:xcLabel ID="ApproversLabel" runat="server" />
<xc:xcLabel ID="ApproversDetailsLabel" runat="server" />
<xc:xcRadioButton ID="SerialButton" runat="server" />
<xc:xcRadioButton ID="ParallelButton" runat="server" />
<xc:xcLabel ID="CCLabel" runat="server" />
<xc:xcRadioButton ID="CCButton" runat="server" />
<xc:xcButton ID="AddButton" runat="server" OnClick="AddButton_Click" />
<xc:xcButton ID="CancelButton" runat="server" />
</asp:Content>
