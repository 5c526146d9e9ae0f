<%@ Control Language="C#" Inherits="xcAdmin.xcGovernanceWizard" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:UpdatePanel ID="updWizard" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcMultiView ID="mvWizardMain" runat="server">
<xc:xcView ID="vwWizardPolicyStart" runat="server" />
<xc:xcView ID="vwWizardQA" runat="server" />
<xc:xcView ID="vwWizardFinish" runat="server" />
</xc:xcMultiView>
<xc:xcLabel ID="WizTitle" runat="server" />
<asp:UpdatePanel ID="updPolicyAndType" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblGovPolicy" runat="server" />
<xc:xcTextBox ID="txtGovPolicyName" runat="server" OnTextChanged="txtGovPolicyName_TextChanged" />
<xc:xcLabel ID="lblPolRequired" runat="server" />
<xc:xcLabel ID="lblType" runat="server" />
<telerik:RadioButtonList ID="rbTypeQuestion" runat="server" OnSelectedIndexChanged="rbTypeQuestion_SelectedIndexChanged" />
<xc:xcLabel ID="lblGovType" runat="server" />
<xc:xcLabel ID="lblSectionQuestion" runat="server" />
<xc:xcRadioButton ID="dqAnswerYes" runat="server" />
<xc:xcRadioButton ID="dqAnswerNo" runat="server" />
<asp:PlaceHolder ID="phDynamicControls" runat="server" />
<xc:xcLabel ID="lblReview" runat="server" />
<xc:xcGrid ID="grdReview" runat="server" OnPreRender="grdReview_PreRender" OnItemCommand="grdReview_ItemCommand" OnNeedDataSource="grdReview_NeedDataSource" OnItemDataBound="grdReview_ItemDataBound" />
<asp:UpdatePanel ID="updSideBar" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblSteps" runat="server" />
<asp:DataList ID="SideBarList" runat="server" OnItemDataBound="SideBarList_ItemDataBound" OnItemCommand="SideBarList_ItemCommand" />
<asp:UpdatePanel ID="updNavButtons" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcButton ID="btnCancel" runat="server" />
<xc:xcButton ID="btnSave" runat="server" />
<xc:xcButton ID="btnFinish" runat="server" />
<xc:xcButton ID="btnBack" runat="server" />
<xc:xcButton ID="btnNext" runat="server" />
<xc:xcButton ID="btnSkip" runat="server" />
