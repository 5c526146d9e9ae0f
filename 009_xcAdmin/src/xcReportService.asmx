<%@ WebService Language="C#" Class="xcReportService" %>
