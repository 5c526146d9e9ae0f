<%@ Control Language="C#" Inherits="xcAdmin.UserControls.LogAsAnother15" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<SharePoint:CssLink ID="CssLink1" runat="server" />
<SharePoint:ScriptLink ID="ScriptLink3" runat="server" />
<SharePoint:ScriptLink ID="ScriptLink2" runat="server" />
<SharePoint:ScriptLink ID="ScriptLink1" runat="server" />
<SharePoint:ScriptLink ID="ScriptLink6" runat="server" />
<SharePoint:CssRegistration ID="CssRegistration1" runat="server" />
<SharePoint:ImageLink ID="ImageLink1" runat="server" />
<SharePoint:ImageRegistration ID="ImageRegistration1" runat="server" />
<SharePoint:SPNoScript ID="SPNoScript1" runat="server" />
<SharePoint:PersonalActions ID="ExplicitLogout" runat="server" />
<SharePoint:ApplicationPageLink ID="ExplicitLogin" runat="server" />
