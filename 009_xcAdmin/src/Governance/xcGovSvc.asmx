<%@ WebService Language="C#" Class="xcAdmin.Governance.xcGovSvc" %>
