<%@ Application Language="C#" Inherits="xcAdmin.Global" %>
