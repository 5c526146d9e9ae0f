<%@ Control Language="C#" Inherits="xcAdmin.UserControls.xcCPTaxonomyPicker" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="xcTaxonomyTree" Src="~/UserControls/xcTaxonomyTree.ascx" %>
<telerik:RadWindow ID="modalPopup" runat="server" />
<uc:xcTaxonomyTree ID="ctrlTaxonomyTree" runat="server" />
<telerik:RadButton ID="RadButtonSelect" runat="server" />
<telerik:RadAutoCompleteBox ID="RadAutoCompleteBoxSelect" runat="server" />
<telerik:RadButton ID="btnOk" runat="server" />
<telerik:RadButton ID="btnCancel" runat="server" />
<asp:Panel ID="loadingPanelWrapper" runat="server" />
<telerik:RadAutoCompleteBox ID="RadAutoCompleteBoxTerms" runat="server" />
<telerik:RadButton ID="SetTermButton" runat="server" OnClick="SetTermButton_Click" />
