<%@ Page Language="C#" Inherits="xcAdmin.PeoplePickerPopUp" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<html>
<head runat="server"></head>
<body>
<form runat="server">
<asp:ScriptManager runat="server" />
<asp:UpdatePanel ID="updbtns" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="ErrorLabel" runat="server" />
<uc:PeopleEditorControl ID="UsersGroupsPeoplePicker" runat="server" />
<xc:xcButton ID="AddButton" runat="server" OnClick="AddButton_Click" />
<xc:xcButton ID="CancelButton" runat="server" />
<asp:HiddenField ID="UserNameHiddenField" runat="server" />
<asp:HiddenField ID="UserEmailHiddenField" runat="server" />
<asp:HiddenField ID="CallerHiddenField" runat="server" />
</form>
</body>
</html>
