<%@ WebService Language="C#" Class="xcAdmin.EndUserProvisioningServices.EndUserProvisioning" %>
