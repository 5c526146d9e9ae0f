<%@ Page Language="C#" Inherits="xcAdmin.xcBackupRestoreMgr" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="updMain" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<xc:xcLabel ID="lblStart" runat="server" />
<xc:xcDateTimePicker ID="dtstart" runat="server" />
<xc:xcLabel ID="lblEnd" runat="server" />
<xc:xcDateTimePicker ID="dtEnd" runat="server" />
<xc:xcButton ID="btnRefresh" runat="server" />
<xc:xcButton ID="btnSelectAll" runat="server" />
<xc:xcButton ID="btnDeleteSelected" runat="server" />
<xc:xcCheckBox ID="cbLatestOnly" runat="server" />
<xc:xcButton ID="btnRestore" runat="server" />
<xc:xcCheckBox ID="cbRestoreGroups" runat="server" />
<xc:xcCheckBox ID="cbRstrUsrToGrps" runat="server" />
<xc:xcCheckBox ID="cbReinstate" runat="server" />
<xc:xcGrid ID="grdBackupList" runat="server" />
</asp:Content>
