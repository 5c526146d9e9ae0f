<%@ Page Language="C#" Inherits="xcAdmin.xcGovernanceAdmin" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server"></head>
<body>
<form runat="server">
<asp:ScriptManager runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<asp:UpdatePanel ID="updHeader" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:ImageButton ID="ImageButton1" runat="server" />
<xc:xcLabel ID="lblAdminTitle" runat="server" />
<telerik:RadTabStrip ID="RadTabStrip1" runat="server" OnTabClick="RadTabStrip1_TabClick" />
<telerik:RadMultiPage ID="RadMultiPage1" runat="server">
<telerik:RadPageView ID="RadPageView1" runat="server" />
<telerik:RadPageView ID="RadPageView2" runat="server" />
<telerik:RadPageView ID="RadPageView3" runat="server" />
<telerik:RadPageView ID="RadPageView4" runat="server" />
<telerik:RadPageView ID="RadPageView5" runat="server" />
</telerik:RadMultiPage>
<xc:xcGrid ID="grdQuestions" runat="server" OnNeedDataSource="grdQuestions_NeedDataSource" OnItemCommand="grdQuestions_ItemCommand" OnItemDataBound="grdQuestions_ItemDataBound" OnDeleteCommand="grdQuestions_DeleteCommand" OnUpdateCommand="grdQuestions_UpdateCommand" OnInsertCommand="grdQuestions_InsertCommand" />
<asp:UpdatePanel ID="updShowControl" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlControl" runat="server" />
<asp:Literal ID="ucName" runat="server" />
<asp:PlaceHolder ID="ucPreview" runat="server" />
<xc:xcButton ID="btnClose" runat="server" />
<xc:xcGrid ID="grdGovTypes" runat="server" OnNeedDataSource="grdGovTypes_NeedDataSource" OnItemDataBound="grdGovTypes_ItemDataBound" OnDeleteCommand="grdGovTypes_DeleteCommand" OnUpdateCommand="grdGovTypes_UpdateCommand" OnInsertCommand="grdGovTypes_InsertCommand" />
<xc:xcListBox ID="drpGovTypeFiler" runat="server" OnSelectedIndexChanged="drpGovTypeFiler_SelectedIndexChanged" />
<xc:xcGrid ID="grdTypeQuestion" runat="server" OnNeedDataSource="grdTypeQuestion_NeedDataSource" OnItemCreated="grdTypeQuestion_ItemCreated" OnItemDataBound="grdTypeQuestion_ItemDataBound" OnDeleteCommand="grdTypeQuestion_DeleteCommand" OnUpdateCommand="grdTypeQuestion_UpdateCommand" OnInsertCommand="grdTypeQuestion_InsertCommand" />
<xc:xcGrid ID="grdDataContract" runat="server" OnNeedDataSource="grdDataContract_NeedDataSource" OnItemDataBound="grdDataContract_ItemDataBound" OnItemCommand="grdDataContract_ItemCommand" OnDeleteCommand="grdDataContract_DeleteCommand" OnUpdateCommand="grdDataContract_UpdateCommand" OnInsertCommand="grdDataContract_InsertCommand" />
<xc:xcLabel ID="lblXmlFile" runat="server" />
<xc:xcDropDownList ID="ddXmlFile" runat="server" OnSelectedIndexChanged="ddXmlFile_SelectedIndexChanged" />
<xc:xcLabel ID="lblField" runat="server" />
<xc:xcTextBox ID="txtField" runat="server" />
<xc:xcLabel ID="lblFillField" runat="server" />
<xc:xcTextBox ID="txtFillField" runat="server" />
<xc:xcButton ID="btnAddToList" runat="server" OnClick="btnAddToList_Click" />
<xc:xcLabel ID="lblStatus" runat="server" />
<telerik:RadFormDecorator ID="RadFormDecorator1" runat="server" />
</form>
</body>
</html>
