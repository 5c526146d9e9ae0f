<%@ Page Language="C#" Inherits="xcAdmin.cpSearchTermsMaint" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<asp:UpdatePanel ID="updTemplateMgr" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<xc:xcMultiView ID="mvComplianceTerms" runat="server">
<xc:xcView ID="vwTermGrid" runat="server" />
<xc:xcView ID="vwTermEdit" runat="server" />
</xc:xcMultiView>
<xc:xcPanel ID="pnlTerms" runat="server" />
<asp:UpdatePanel ID="updgrd" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcGrid ID="grdSearchTerms" runat="server" OnSortCommand="grdSearchTerms_SortCommand" OnItemCommand="grdSearchTerms_ItemCommand" />
<asp:UpdatePanel ID="updEdit" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblAction" runat="server" />
<xc:xcButton ID="btnOK" runat="server" OnClick="btnOK_Click" />
<xc:xcButton ID="btnCancel" runat="server" OnClick="btnCancel_Click" />
<xc:xcLabel ID="lblTermTitle" runat="server" />
<xc:xcTextBox ID="txtTermName" runat="server" />
<xc:xcLabel ID="lblDescription" runat="server" />
<xc:xcTextBox ID="txtDescription" runat="server" />
<xc:xcLabel ID="lblRegExName" runat="server" />
<xc:xcTextBox ID="txtRegexName" runat="server" />
<xc:xcLabel ID="lblRegex" runat="server" />
<xc:xcTextBox ID="txtRegex" runat="server" />
<xc:xcCheckBox ID="chkPublic" runat="server" />
<xc:xcLabel ID="lblSampleText" runat="server" />
<xc:xcTextBox ID="txtSampleText" runat="server" />
<xc:xcButton ID="btnTest" runat="server" OnClick="btnTest_Click" />
</asp:Content>
