<%@ Page Language="C#" Inherits="xcAdmin.xcObjProperties" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<html>
<head runat="server"><title><asp:Literal ID="Title1" runat="server" /></title></head>
<body>
<form runat="server">
<asp:Label ID="lblObjType" runat="server" /><br />
<asp:Label ID="lblObjName" runat="server" /><br />
<asp:Label ID="lblObjURL" runat="server" /><br />
<telerik:RadGrid ID="grdObjProperties" runat="server" AutoGenerateColumns="false" OnItemDataBound="grdObjProperties_ItemDataBound" OnPreRender="grdObjProperties_PreRender">
<MasterTableView>
<Columns>
<telerik:GridBoundColumn UniqueName="PropertyNameCol" DataField="PropertyName" />
<telerik:GridBoundColumn UniqueName="PropertyValueCol" DataField="PropertyValue" />
</Columns>
</MasterTableView>
</telerik:RadGrid>
<asp:Button ID="xcBtnTotals" runat="server" OnClick="xcBtnTotals_Click" />
<asp:Label ID="lblTotals" runat="server" /><br />
<asp:Label ID="lblActivity" runat="server" />
</form>
</body>
</html>
