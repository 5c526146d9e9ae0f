<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head><title>Dashboard</title></head>
<body>
<% foreach (var link in ((xcAdmin.Areas.UI.Models.Links)Model).GetDashboardLinks()) { %>
    <a href="<%: link.URL %>" target="<%: link.Target %>"><%: link.Description %></a><br />
<% } %>
</body>
</html>
