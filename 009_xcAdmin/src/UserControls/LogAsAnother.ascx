<%@ Control Language="C#" Inherits="xcAdmin.UserControls.LogAsAnother" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<SharePoint:ScriptLink ID="ScriptLink2" runat="server" />
<SharePoint:CssLink ID="CssLink1" runat="server" />
<SharePoint:PersonalActions ID="ExplicitLogout" runat="server" />
<SharePoint:ApplicationPageLink ID="ExplicitLogin" runat="server" />
