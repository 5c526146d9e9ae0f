<%@ Control Language="C#" Inherits="xcAdmin.ScheduleMaint" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<asp:UpdatePanel ID="upd1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updSched" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updSchedOnly" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updList" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updButtons" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updDistribDetails" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updSiteUrl" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlJobInfo" runat="server" />
<xc:xcLabel ID="lblGeneralJobInfo" runat="server" />
<xc:xcLabel ID="lblJobName" runat="server" />
<xc:xcTextBox ID="txtJobName" runat="server" />
<xc:xcCheckBox ID="cbActive" runat="server" />
<xc:xcLabel ID="lblJobDescription" runat="server" />
<xc:xcTextBox ID="txtJobDescription" runat="server" />
<xc:xcLabel ID="lblFileName" runat="server" />
<xc:xcTextBox ID="txtFileName" runat="server" />
<xc:xcLabel ID="lblReportFormat" runat="server" />
<xc:xcDropDownList ID="ddReportFormat" runat="server" OnSelectedIndexChanged="ddReportFormat_SelectedIndexChanged" />
<xc:xcCheckBox ID="cbInclude" runat="server" />
<asp:ImageButton ID="btnInfoInclude" runat="server" OnClick="btnInfoInclude_Click" />
<xc:xcCheckBox ID="cbKeepVersion" runat="server" />
<xc:xcPanel ID="SchedStuff" runat="server" />
<xc:xcLabel ID="lblScheduleDetails" runat="server" />
<xc:xcLabel ID="lblStart" runat="server" />
<xc:xcDateTimePicker ID="dtStart" runat="server" />
<xc:xcCheckBox ID="cbRecurring" runat="server" />
<asp:ImageButton ID="btnInfoRecurring" runat="server" OnClick="btnInfoRecurring_Click" />
<xc:xcLabel ID="lblInterval" runat="server" />
<xc:xcNumericTextBox ID="txtInterval" runat="server" />
<xc:xcDropDownList ID="ddIntervalType" runat="server" />
<xc:xcLabel ID="lblEnd" runat="server" />
<xc:xcDateTimePicker ID="dtEnd" runat="server" />
<xc:xcLabel ID="lblIntervalOverrideMessage" runat="server" />
<xc:xcPanel ID="DistStuff" runat="server" />
<xc:xcLabel ID="lblDistDetails" runat="server" />
<asp:PlaceHolder ID="phDistEmailInfo" runat="server" />
<xc:xcLabel ID="lblSendTo" runat="server" />
<uc:PeopleEditorControl ID="pckSendToList" runat="server" />
<xc:xcLabel ID="lblSubject" runat="server" />
<xc:xcTextBox ID="txtSubject" runat="server" />
<xc:xcLabel ID="lblEmailMessage" runat="server" />
<xc:xcTextBox ID="txtEmailMessage" runat="server" />
<asp:PlaceHolder ID="phSiteLibUrl" runat="server" />
<xc:xcLabel ID="xcLabelFarm" runat="server" />
<xc:xcDropDownList ID="ddFarmsDes" runat="server" OnSelectedIndexChanged="ddFarmsDes_SelectedIndexChanged" />
<xc:xcLabel ID="lblLibraryList" runat="server" />
<xc:xcLabel ID="lblDestinationSite" runat="server" />
<xc:xcTextBox ID="txtLibraryList" runat="server" />
<asp:HiddenField ID="hdCacheUpdated" runat="server" />
<xc:xcButton ID="xcBrowseDes" runat="server" OnClick="xcBrowseDes_Click" />
<xc:xcButton ID="btnClearList" runat="server" OnClick="btnClearList_Click" />
<xc:xcCheckBox ID="chkEmailViolator" runat="server" OnCheckedChanged="chkEmailViolator_OnChecked" />
<asp:PlaceHolder ID="phCustomMessage" runat="server" />
<xc:xcCheckBox ID="chkEmailCustomToViolator" runat="server" OnCheckedChanged="chkEmailCustomToViolator_OnChecked" />
<xc:xcLabel ID="XcLabel7" runat="server" />
<xc:xcTextBox ID="txtCustomSubject" runat="server" />
<xc:xcLabel ID="XcLabel8" runat="server" />
<textarea runat="server" id="txtPolicyCustomMessage"></textarea>
<asp:PlaceHolder ID="phEmailCheckBoxes" runat="server" />
<xc:xcCheckBox ID="cbDistAdmins" runat="server" />
<asp:ImageButton ID="btnDistAdmins" runat="server" OnClick="btnDistAdmins_Click" />
<xc:xcCheckBox ID="cbSiteAdmins" runat="server" />
<xc:xcCheckBox ID="cbByHierarchy" runat="server" />
<asp:ImageButton ID="btnByHierarchy" runat="server" OnClick="btnByHierarchy_Click" />
<asp:HiddenField ID="hdCacheID" runat="server" />
<xc:xcButton ID="btnHistory" runat="server" />
<xc:xcButton ID="btnAdd" runat="server" />
<xc:xcButton ID="btnScheduleOther" runat="server" />
<xc:xcButton ID="btnUpdate" runat="server" />
<xc:xcButton ID="btnDelete" runat="server" />
<xc:xcButton ID="btnCancel" runat="server" />
<asp:HiddenField ID="hdListGuid" runat="server" />
<asp:HiddenField ID="hdSiteGuid" runat="server" />
<asp:HiddenField ID="hdWebGuid" runat="server" />
