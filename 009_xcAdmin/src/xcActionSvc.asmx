<%@ WebService Language="C#" Class="xcAdmin.xcActionSvc" %>
