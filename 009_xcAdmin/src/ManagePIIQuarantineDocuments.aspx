<%@ Page Language="C#" Inherits="xcAdmin.ManagePIIQuarantineDocuments" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
<asp:UpdatePanel ID="updMain" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcButton ID="RemoveButton" runat="server" OnClick="RemoveButton_Click" />
<xc:xcButton ID="DeleteButton" runat="server" OnClick="DeleteButton_Click" />
<xc:xcLabel ID="ErrorLabel" runat="server" />
<xc:xcLabel ID="MessageLabel" runat="server" />
<xc:xcGrid ID="QuarantineGrid" runat="server" OnNeedDataSource="QuarantineGrid_NeedDataSource" />
</asp:Content>
