<%@ Page Language="C#" Inherits="xcAdmin.ResetConfigSettings" MasterPageFile="~/xcAdminAction.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadCodeBlock ID="RadCodeBlock1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadSplitter ID="rsNavContainer" runat="server" />
<telerik:RadPane ID="rpCategories" runat="server" />
<xc:xcLabel ID="lblCategories" runat="server" />
<telerik:RadMenu ID="rmCategories" runat="server" OnItemClick="rmCategories_ItemClick" />
<telerik:RadPane ID="rpConfigSettings" runat="server" />
<xc:xcPanel ID="pnlMenu" runat="server" />
<xc:xcCheckBox ID="cbIncludeAdvancedSettings" runat="server" OnCheckedChanged="cbIncludeAdvancedSettings_OnChange" />
<xc:xcCheckBox ID="cbIncludeHiddenSettings" runat="server" OnCheckedChanged="cbIncludeHiddenSettings_OnChange" />
<xc:xcCheckBox ID="cbShowHiddenOnly" runat="server" OnCheckedChanged="cbShowHiddenOnly_OnChange" />
<xc:xcCheckBox ID="cbIncludeSettingColumn" runat="server" />
<xc:xcCheckBox ID="cbIncludeDefaultColumn" runat="server" />
<asp:UpdatePanel ID="updgrd" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcGrid ID="grdSettings" runat="server" OnNeedDataSource="grdSettings_NeedDataSource" OnSortCommand="grdSettings_SortCommand" OnPageSizeChanged="grdSettings_PageSizeChanged" OnPageIndexChanged="grdSettings_PageIndexChanged" OnItemCreated="grdSettings_ItemCreated" OnItemDataBound="grdSettings_ItemDataBound" OnUpdateCommand="grdSettings_UpdateCommand" OnInsertCommand="grdSettings_InsertCommand" OnItemCommand="grdSettings_ItemCommand" OnBiffExporting="grdSettings_BiffExporting" OnPdfExporting="grdSettings_PdfExporting" />
</asp:Content>
