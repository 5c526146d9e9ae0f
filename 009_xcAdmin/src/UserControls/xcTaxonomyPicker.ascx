<%@ Control Language="C#" Inherits="xcAdmin.UserControls.xcTaxonomyPicker" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="Taxonomy" Namespace="Microsoft.SharePoint.Taxonomy" Assembly="Microsoft.SharePoint" %>
<SharePoint:ScriptLink ID="ScriptLink2" runat="server" />
<Taxonomy:TaxonomyWebTaggingControl ID="TaxonomyControl" runat="server" />
