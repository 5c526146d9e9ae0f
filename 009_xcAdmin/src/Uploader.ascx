<%@ Control Language="C#" Inherits="xcAdmin.Uploader" %>
