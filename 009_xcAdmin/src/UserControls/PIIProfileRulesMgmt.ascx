<%@ Control Language="C#" Inherits="xcAdmin.UserControls.PIIProfileRulesMgmt" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="ApprovalPeoplePicker" Src="~/UserControls/ApprovalPeoplePicker.ascx" %>
<%@ Register TagPrefix="uc" TagName="PeoplePickerUserControl" Src="~/UserControls/PeoplePicker.ascx" %>
<asp:UpdatePanel ID="MyId" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="PageLabel" runat="server" />
<xc:xcHyperLink ID="lnkHelp" runat="server" />
<xc:xcLabel ID="UserWarningLabel" runat="server" />
<xc:xcLabel ID="ScreenDescLabel" runat="server" />
<xc:xcLabel ID="InactiveRuleLabel" runat="server" />
<xc:xcDropDownList ID="RulesNamesDropDownCustom" runat="server" />
<xc:xcLabel ID="ErrorLabel" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<table><tr><td runat="server" id="MildButton"></td><td runat="server" id="Mild_NoActionBlock"></td><td runat="server" id="Mild_NoAction_PeopleEditor_Div"></td><td runat="server" id="Mild_QuarantineBlock"></td><td runat="server" id="Mild_Quarantine_Alert_ListBox_Div"></td><td runat="server" id="Mild_Quarantine_PeopleEditor_Div"></td><td runat="server" id="Mild_ApprovalWfBlock"></td><td runat="server" id="Mild_RemoveContentBlock"></td><td runat="server" id="Mild_RemoveContent_PeopleEditor_Div"></td><td runat="server" id="Moderate_NoActionBlock"></td><td runat="server" id="Moderate_NoAction_PeopleEditor_Div"></td><td runat="server" id="Moderate_QuarantineBlock"></td><td runat="server" id="Moderate_Quarantine_Alert_ListBox_Div"></td><td runat="server" id="Moderate_Quarantine_PeopleEditor_Div"></td><td runat="server" id="Moderate_ApprovalWfBlock"></td><td runat="server" id="Moderate_RemoveContentBlock"></td><td runat="server" id="Moderate_RemoveContent_PeopleEditor_Div"></td><td runat="server" id="Severe_NoActionBlock"></td><td runat="server" id="Severe_NoAction_PeopleEditor_Div"></td><td runat="server" id="Severe_QuarantineBlock"></td><td runat="server" id="Severe_Quarantine_Alert_ListBox_Div"></td><td runat="server" id="Severe_Quarantine_PeopleEditor_Div"></td><td runat="server" id="Severe_ApprovalWfBlock"></td><td runat="server" id="Severe_RemoveContentBlock"></td><td runat="server" id="Severe_RemoveContent_PeopleEditor_Div"></td></tr></table>
<xc:xcLabel ID="MildLabel" runat="server" />
<div runat="server" id="ModerateButton"></div>
<xc:xcLabel ID="ModerateLabel" runat="server" />
<div runat="server" id="SevereButton"></div>
<xc:xcLabel ID="SevereLabel" runat="server" />
<asp:MultiView ID="MainView" runat="server">
<asp:View ID="View1" runat="server" />
<asp:View ID="View2" runat="server" />
<asp:View ID="View3" runat="server" />
</asp:MultiView>
<xc:xcCheckBox ID="UpdateSavedCheckBox" runat="server" />
<xc:xcRadioButton ID="Mild_NoActionButton" runat="server" />
<xc:xcCheckBox ID="Mild_NoAction_AlertUser_CheckBox" runat="server" />
<uc:PeoplePickerUserControl ID="Mild_NoAction_PeopleEditor" runat="server" />
<xc:xcRadioButton ID="Mild_QuarantineButton" runat="server" />
<xc:xcLabel ID="Mild_lblDestinationURL" runat="server" />
<xc:xcCheckBox ID="Mild_Quarantine_AlertGroup_Checkbox" runat="server" />
<xc:xcListBox ID="Mild_Quarantine_Alert_ListBox" runat="server" />
<xc:xcCheckBox ID="Mld_Quarantine_AlertUser_Checkbox" runat="server" />
<uc:PeoplePickerUserControl ID="Mild_Quarantine_PeopleEditor" runat="server" />
<xc:xcRadioButton ID="Mild_ApprovalWfButton" runat="server" />
<uc:ApprovalPeoplePicker ID="Mild_Approval_PeopleEditor" runat="server" />
<xc:xcLabel ID="Mild_Approval_Request_Label" runat="server" />
<xc:xcTextBox ID="Mild_Approval_Message_TextBox" runat="server" />
<xc:xcRadioButton ID="Mild_RemoveContentButton" runat="server" />
<xc:xcCheckBox ID="Mild_RemoveContent_AlertUser_CheckBox" runat="server" />
<uc:PeoplePickerUserControl ID="Mild_RemoveContent_PeopleEditor" runat="server" />
<xc:xcLabel ID="MildNextLabel" runat="server" />
<xc:xcButton ID="MildView_Moderate" runat="server" />
<xc:xcRadioButton ID="Moderate_NoActionButton" runat="server" />
<xc:xcCheckBox ID="Moderate_NoAction_AlertUser_CheckBox" runat="server" />
<uc:PeoplePickerUserControl ID="Moderate_NoAction_PeopleEditor" runat="server" />
<xc:xcRadioButton ID="Moderate_QuarantineButton" runat="server" />
<xc:xcLabel ID="Moderate_lblDestinationURL" runat="server" />
<xc:xcCheckBox ID="Moderate_Quarantine_AlertGroup_Checkbox" runat="server" />
<xc:xcListBox ID="Moderate_Quarantine_Alert_ListBox" runat="server" />
<xc:xcCheckBox ID="Moderate_Quarantine_AlertUser_Checkbox" runat="server" />
<uc:PeoplePickerUserControl ID="Moderate_Quarantine_PeopleEditor" runat="server" />
<xc:xcRadioButton ID="Moderate_ApprovalWfButton" runat="server" />
<uc:ApprovalPeoplePicker ID="Moderate_Approval_PeopleEditor" runat="server" />
<xc:xcLabel ID="Moderate_Approval_Request_Label" runat="server" />
<xc:xcTextBox ID="Moderate_Approval_Message_TextBox" runat="server" />
<xc:xcRadioButton ID="Moderate_RemoveContentButton" runat="server" />
<xc:xcCheckBox ID="Moderate_RemoveContent_AlertUser_CheckBox" runat="server" />
<uc:PeoplePickerUserControl ID="Moderate_RemoveContent_PeopleEditor" runat="server" />
<xc:xcLabel ID="ModerateNextLabel" runat="server" />
<xc:xcButton ID="ModerateView_Mild" runat="server" />
<xc:xcButton ID="ModerateView_Severe" runat="server" />
<xc:xcRadioButton ID="Severe_NoActionButton" runat="server" />
<xc:xcCheckBox ID="Severe_NoAction_AlertUser_CheckBox" runat="server" />
<uc:PeoplePickerUserControl ID="Severe_NoAction_PeopleEditor" runat="server" />
<xc:xcRadioButton ID="Severe_QuarantineButton" runat="server" />
<xc:xcLabel ID="Severe_lblDestinationURL" runat="server" />
<xc:xcCheckBox ID="Severe_Quarantine_AlertGroup_Checkbox" runat="server" />
<xc:xcListBox ID="Severe_Quarantine_Alert_ListBox" runat="server" />
<xc:xcCheckBox ID="Severe_Quarantine_AlertUser_Checkbox" runat="server" />
<uc:PeoplePickerUserControl ID="Severe_Quarantine_PeopleEditor" runat="server" />
<xc:xcRadioButton ID="Severe_ApprovalWfButton" runat="server" />
<uc:ApprovalPeoplePicker ID="Severe_Approval_PeopleEditor" runat="server" />
<xc:xcLabel ID="Severe_Approval_Request_Label" runat="server" />
<xc:xcTextBox ID="Severe_Approval_Message_TextBox" runat="server" />
<xc:xcRadioButton ID="Severe_RemoveContentButton" runat="server" />
<xc:xcCheckBox ID="Severe_RemoveContent_AlertUser_CheckBox" runat="server" />
<uc:PeoplePickerUserControl ID="Severe_RemoveContent_PeopleEditor" runat="server" />
<xc:xcLabel ID="SevereNextLabel" runat="server" />
<xc:xcButton ID="SevereView_Moderate" runat="server" />
<xc:xcButton ID="ApplyActionsButton" runat="server" OnClick="ApplyActionsButton_Click" />
<xc:xcButton ID="SaveProfileButton" runat="server" OnClick="SaveProfileButton_Click" />
<xc:xcButton ID="DeleteProfileButton" runat="server" OnClick="DeleteProfileButton_Click" />
<xc:xcButton ID="CancelProfileButton" runat="server" OnClick="CancelProfileButton_Click" />
<xc:xcButton ID="AddProfileButton" runat="server" OnClick="AddProfileButton_Click" />
