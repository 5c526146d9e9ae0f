<%@ Page Language="C#" Inherits="xcAdmin.xcManageLinkGroups" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="TreeBuilder" Src="~/TreeBuilder.ascx" %>
<html>
<head runat="server" id="Head1"></head>
<body>
<form runat="server" id="form1">
<asp:ScriptManager ID="ScriptManager2" runat="server" />
<asp:UpdatePanel ID="updatepanel1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<telerik:RadCodeBlock ID="RadCodeBlock2" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<asp:UpdatePanel ID="updTabStrip" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadTabStrip ID="LinkedGroupTabStrip" runat="server" OnTabClick="LinkedGroupTabStrip_TabClick" />
<telerik:RadSplitter ID="rsContainer" runat="server" />
<telerik:RadPane ID="rpContent" runat="server" />
<xc:xcMultiView ID="contentMultiView" runat="server">
<xc:xcView ID="rpvMasterGroup" runat="server" />
<xc:xcView ID="rpvMemeberGroups" runat="server" />
<xc:xcView ID="rpvSummary" runat="server" />
</xc:xcMultiView>
<xc:xcLabel ID="lblMasterGroupSelectTitle" runat="server" />
<asp:UpdatePanel ID="upTreeBuilderUp" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlPickerDown" runat="server" />
<uc:TreeBuilder ID="tbMasterGroup" runat="server" />
<xc:xcLabel ID="lblLinkedNameTitle" runat="server" />
<xc:xcLabel ID="lblMasterNameTitle" runat="server" />
<xc:xcLabel ID="lblMasterUrlTitle" runat="server" />
<xc:xcLabel ID="lblMemeberGroupSelectTitle" runat="server" />
<asp:UpdatePanel ID="upTreeBuilder" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlmemberGroupPicker" runat="server" />
<uc:TreeBuilder ID="tbMemeberGroups" runat="server" />
<xc:xcLabel ID="lblReview" runat="server" />
<asp:PlaceHolder ID="phPreview" runat="server" />
<asp:UpdatePanel ID="updUp" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcButton ID="btnCreateGroup" runat="server" OnClick="btnCreateGroup_Click" />
<xc:xcButton ID="btnSelect" runat="server" OnClick="btnSelect_Click" />
<xc:xcButton ID="btnCancel" runat="server" OnClick="btnCancel_Click" />
</form>
</body>
</html>
