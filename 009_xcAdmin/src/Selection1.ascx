<%@ Control Language="C#" Inherits="xcAdmin.Selection1" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="TreeBuilder" Src="~/TreeBuilder.ascx" %>
<%@ Register TagPrefix="uc" TagName="Uploader" Src="~/Uploader.ascx" %>
<asp:UpdatePanel ID="updSelection" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="updButtons1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="upTreeBuilder" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlSelection" runat="server" />
<xc:xcGrid ID="xcGrid1" runat="server" OnItemCommand="xcGrid1_ItemCommand" OnItemDataBound="xcGrid1_ItemDataBound" OnDetailTableDataBind="xcGrid1_DetailTableDataBind" OnDeleteCommand="xcGrid1_DeleteCommand"><MasterTableView><DetailTables><telerik:GridTableView runat="server" /></DetailTables></MasterTableView></xc:xcGrid>
<xc:xcPanel ID="pnlButtons" runat="server" />
<asp:ImageButton ID="btnPicker" runat="server" OnClick="btnPicker_Click" />
<xc:xcButton ID="btnShowPicker" runat="server" />
<xc:xcButton ID="btnSaveSelection" runat="server" OnClick="btnSaveSelection_Click" />
<xc:xcButton ID="btnSelectSelection" runat="server" OnClick="btnSelectSelection_Click" />
<xc:xcButton ID="btnDownload" runat="server" OnClick="btnDownload_Click" />
<xc:xcButton ID="btnUpload" runat="server" OnClick="btnUpload_Click" />
<xc:xcPanel ID="pnlPicker" runat="server" />
<uc:TreeBuilder ID="TreeBuilderMaster" runat="server" />
<xc:xcPanel ID="pnlUpload" runat="server" />
<xc:xcLabel ID="lblHeader" runat="server" />
<uc:Uploader ID="upload" runat="server" />
<xc:xcCheckBox ID="chckReplace" runat="server" />
<xc:xcPanel ID="pnlSaveSelection" runat="server" />
<xc:xcLabel ID="lblSelectName" runat="server" />
<xc:xcTextBox ID="txtSaveCurrentSelection" runat="server" />
<xc:xcLabel ID="lblSelectDescription" runat="server" />
<xc:xcTextBox ID="txtCurrentSelectionDescription" runat="server" />
<xc:xcLabel ID="lblSelectionScope" runat="server" />
<xc:xcRadioButton ID="rbPublic" runat="server" />
<xc:xcRadioButton ID="rbPrivate" runat="server" />
<xc:xcPanel ID="pnlSelectSelection" runat="server" />
<xc:xcCheckBox ID="chkReplaceSS" runat="server" />
<xc:xcGrid ID="grdReusableSelections" runat="server" OnNeedDataSource="grdReusableSelections_NeedDataSource" OnSortCommand="grdReusableSelections_SortCommand" OnItemCommand="grdReusableSelections_ItemCommand" OnPageSizeChanged="grdReusableSelections_PageSizeChanged" OnPageIndexChanged="grdReusableSelections_PageIndexChanged" />
<xc:xcButton ID="btnApply" runat="server" OnClick="btnApply_Click" />
<xc:xcButton ID="btnCancel" runat="server" OnClick="btnCancel_Click" />
