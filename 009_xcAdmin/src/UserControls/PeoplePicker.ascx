<%@ Control Language="C#" Inherits="xcAdmin.UserControls.PeoplePickerUserControl" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<telerik:RadCodeBlock ID="RadCodeBlock1" runat="server" />
<asp:UpdatePanel ID="UpdateView1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<telerik:RadButton ID="AddButton" runat="server" />
<telerik:RadButton ID="DeleteButton" runat="server" OnClick="DeleteButton_Click" />
<xc:xcListBox ID="UsersListBox" runat="server" />
