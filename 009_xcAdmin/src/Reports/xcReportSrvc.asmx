<%@ WebService Language="C#" Class="xcAdmin.Reports.xcReportSrvc" %>
