<%@ Page Language="C#" Inherits="xcAdmin.xcStorageMaintenance" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<xc:xcLabel ID="lblTitle" runat="server" />
<asp:Label ID="WarningLabel" runat="server" />
<asp:Label ID="lblFarm" runat="server" />
<xc:xcDropDownList ID="ddFarms" runat="server" />
<asp:Label ID="lblMonths" runat="server" />
<asp:TextBox ID="txtMonths" runat="server" />
</asp:Content>
