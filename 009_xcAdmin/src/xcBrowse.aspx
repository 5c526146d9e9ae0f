<%@ Page Language="C#" Inherits="xcAdmin.xcBrowse" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="QuickSearch" Src="~/QuickSearch.ascx" %>
<%@ Register TagPrefix="uc" TagName="UserCredential" Src="~/UserCredential.ascx" %>
<%@ Register TagPrefix="uc" TagName="xcDelayedDelete" Src="~/xcDelayedDelete.ascx" %>
<html>
<head runat="server" id="Head1"></head>
<body>
<form runat="server" id="form1">
<asp:ScriptManager ID="ScriptManager2" runat="server" />
<asp:UpdatePanel ID="updatepanel1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" OnAjaxRequest="RadAjaxManager1_AjaxRequest" />
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadWindowManager ID="RadWindowManager2" runat="server" />
<asp:PlaceHolder ID="LogAsAnotherPlaceHolder" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<uc:QuickSearch ID="QuickSearch1" runat="server" />
<xc:xcLabel ID="lblSelection" runat="server" />
<xc:xcMultiView ID="xcMVFrSite" runat="server">
<xc:xcView ID="VShwOnlyForSite" runat="server" />
<xc:xcView ID="VNotValid" runat="server" />
<xc:xcView ID="VTree" runat="server" />
</xc:xcMultiView>
<xc:xcRadioButton ID="rbCopyUnder" runat="server" OnCheckedChanged="rbCopyUnder_CheckedChanged" />
<xc:xcRadioButton ID="rbOverwrite" runat="server" OnCheckedChanged="rbOverwrite_CheckedChanged" />
<xc:xcLabel ID="xcLabel123" runat="server" />
<xc:xcTreeView ID="xcTree" runat="server" OnNodeClick="xcTree_NodeClick" OnNodeExpand="xcTree_NodeExpand" />
<asp:PlaceHolder ID="PHSubSiteSettings" runat="server" />
<xc:xcLabel ID="XcLabel12" runat="server" />
<xc:xcLabel ID="lblDynamicURL" runat="server" />
<xc:xcTextBox ID="xcSubSiteRelative" runat="server" OnTextChanged="xcSubSiteRelative_TextChanged" />
<asp:PlaceHolder ID="ValidateURLHolder" runat="server" />
<xc:xcCheckBox ID="chkOverwriteUrl" runat="server" OnCheckedChanged="chkOverwriteUrl_CheckedChanged" />
<asp:PlaceHolder ID="phSiteSecurity" runat="server" />
<xc:xcLabel ID="XcLabel3" runat="server" />
<xc:xcRadioButton ID="RadCreateInheritedSubweb" runat="server" />
<xc:xcRadioButton ID="RadCreateUniqueSubweb" runat="server" />
<xc:xcLabel ID="sdv" runat="server" />
<xc:xcLabel ID="XcLabel6" runat="server" />
<xc:xcCheckBox ID="chkShwPrntQuickLunch" runat="server" />
<xc:xcCheckBox ID="chkDsplyStTpLnkBar" runat="server" />
<xc:xcCheckBox ID="chkUseTpLinkBarfromParent" runat="server" />
<asp:PlaceHolder ID="PHSiteCollSettings" runat="server" />
<xc:xcLabel ID="XcLabel4" runat="server" />
<asp:PlaceHolder ID="phWapNotSelected" runat="server" />
<xc:xcLabel ID="XcLabel11" runat="server" />
<xc:xcTextBox ID="xcSiteColOverwrite" runat="server" />
<asp:PlaceHolder ID="phWapSelected" runat="server" />
<xc:xcLabel ID="lblURL" runat="server" />
<xc:xcTextBox ID="xcWapURL" runat="server" />
<xc:xcDropDownList ID="xcPrefix" runat="server" OnSelectedIndexChanged="xcPrefix_SelectedIndexChanged" />
<xc:xcTextBox ID="xcRelative" runat="server" />
<asp:PlaceHolder ID="ValidateURLHolder2" runat="server" />
<asp:PlaceHolder ID="phSiteColSecurity" runat="server" />
<xc:xcCheckBox ID="chkCryPermSiteCol" runat="server" />
<asp:PlaceHolder ID="phListOverwrite" runat="server" />
<xc:xcLabel ID="XcLabel10" runat="server" />
<xc:xcCheckBox ID="chkOverwriteList" runat="server" />
<asp:PlaceHolder ID="phSecurityList" runat="server" />
<xc:xcLabel ID="XcLabel13" runat="server" />
<xc:xcCheckBox ID="chkListSecurity" runat="server" />
<asp:PlaceHolder ID="phVersioning" runat="server" />
<xc:xcLabel ID="XcLabel7" runat="server" />
<xc:xcLabel ID="lblVersion" runat="server" />
<xc:xcDropDownList ID="ddlVersions" runat="server" OnSelectedIndexChanged="ddlVersions_SelectedIndexChanged" />
<asp:PlaceHolder ID="phBackup" runat="server" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<uc:xcDelayedDelete ID="DelayedDeleteControl" runat="server" />
<xc:xcPanel ID="rpbAll1" runat="server" />
<xc:xcLabel ID="lblAdvancedSettings1" runat="server" />
<asp:PlaceHolder ID="DestinationSiteTemplate" runat="server" />
<asp:PlaceHolder ID="phInitialDestSiteTempSPVersion" runat="server" />
<xc:xcLabel ID="XcLabel1512" runat="server" />
<xc:xcCheckBox ID="chkTemplate" runat="server" />
<asp:Button ID="btnWhatdoes" runat="server" OnClick="btnWhatdoes_Click" />
<asp:PlaceHolder ID="DestinationContentDB" runat="server" />
<xc:xcLabel ID="XcLabel15e" runat="server" />
<xc:xcLabel ID="XcLabel5" runat="server" />
<xc:xcDropDownList ID="ddlContentDB" runat="server" />
<uc:UserCredential ID="userCredUC" runat="server" IsItSource="true" />
<xc:xcButton ID="btnSelect" runat="server" OnClick="btnSelect_Click" />
<xc:xcButton ID="btnCancel" runat="server" OnClick="btnCancel_Click" />
<asp:HiddenField ID="RelativeURL" runat="server" />
<asp:HiddenField ID="FullURL" runat="server" />
<asp:HiddenField ID="Title" runat="server" />
</form>
</body>
</html>
