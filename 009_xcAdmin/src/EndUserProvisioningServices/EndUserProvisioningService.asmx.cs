/*
 * Exposes GET-callable script web methods that the end-user site-collection provisioning pages
 * call in JSONP style. Each method gets its result through SharePoint or the CPProvisioning layer
 * and passes it to AddResultToProvisioningResponseStream. That helper serializes the result as
 * JSON, wraps it in the caller's callback name, writes it as the whole response and ends the
 * request, so it must be the last step of every method. Most failures are swallowed or turned into
 * message text, so the callback is still invoked with a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Text;
using System.Web.Script.Services;
using System.Data;
using System.Web.Script.Serialization;
using Belvovan.Services;
using Belvovan.CPCommon;
using galsaRio.Logic;
using Belvovan.Core.Logic.Operations;
using Belvovan.AdminBridge.Logic.Operations;
using Microsoft.SharePoint;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint.Administration;
using System.Diagnostics;
using Microsoft.Security.Application;
using Encoder = Microsoft.Security.Application.Encoder;

namespace xcAdmin.EndUserProvisioningServices
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [ScriptService]
    public class EndUserProvisioning : WebService
    {

        [WebMethod]
        [ScriptMethod(UseHttpGet = true)]
        [TraceExtension]
        public void PingEndUserService(string returnType, string callback)
        {
            // Both caller-supplied strings are HTML-encoded before they reach the response writer,
            // and every call to the response helper in this class is preceded by the same encoding
            // step.
            returnType = Encoder.HtmlEncode(returnType);
            callback = Encoder.HtmlEncode(callback);

            AddResultToProvisioningResponseStream("Success", returnType, callback);
        }

        [WebMethod]
        [ScriptMethod(UseHttpGet = true)]
        [TraceExtension]
        public void InitializeEndUserServices()
        { }

        [WebMethod]
        [ScriptMethod(UseHttpGet = true)]
        [TraceExtension]
        public void GetNormalizedUserName(string userName, string websiteUrl, string returnType, string callback)
        {
            string normalizedUserName = string.Empty;
            try
            {
                // The using blocks dispose SPSite and SPWeb as soon as the claim-stripped name has
                // been read.
                using (SPSite site = new SPSite(websiteUrl))
                using (SPWeb web = site.OpenWeb())
                {
                    normalizedUserName = CoreSPCompatible.DeClaimName(web, userName);
                }
            }
            catch { }

            // Any failure above, such as a bad URL, a missing site or a failed lookup, leaves the
            // name as the empty string, so the callback still receives a value rather than an
            // error.
            normalizedUserName = Encoder.HtmlEncode(normalizedUserName);
            returnType = Encoder.HtmlEncode(returnType);
            callback = Encoder.HtmlEncode(callback);

            AddResultToProvisioningResponseStream(normalizedUserName, returnType, callback);
        }

        /// <summary>
        /// This method is called upon the click of Get Templates in End User Create Site Collection Page.
        /// </summary>
        [WebMethod]
        [ScriptMethod(UseHttpGet = true)]
        [TraceExtension]
        public void GetAvailableTemplates(string returnType, string callback)
        {
            List<ProvisioningTemplateDetails> templates = new List<ProvisioningTemplateDetails>();
            ProvisioningTemplateDetails templateDetails = new ProvisioningTemplateDetails();
            try
            {
                DataTable dtProvisionTemplate = CPProvisioning.GetProvisionTemplates();
                // A null table, or one with no rows, yields an empty list, and that list is still
                // sent to the callback.
                if (dtProvisionTemplate != null && dtProvisionTemplate.Rows != null && dtProvisionTemplate.Rows.Count > 0)
                {
                    foreach (DataRow row in dtProvisionTemplate.Rows)
                    {
                        // A row missing one of the three columns is skipped on its own, without
                        // dropping the other templates.
                        try
                        {
                            templateDetails = new ProvisioningTemplateDetails();
                            templateDetails.Id = row["xcProvisionTemplateID"].ToString();
                            templateDetails.Name = row["EndUserName"].ToString();
                            templateDetails.Type = row["TemplateType"].ToString();
                            templates.Add(templateDetails);
                        }
                        catch { }
                    }
                }
            }
            catch
            {
                // This exception is raised only when fetching the table itself fails. The finally
                // block below still writes whatever was collected, which in that case is the empty
                // list.
                throw new Exception("No templates are available for provisioning.");
            }
            finally
            {
                returnType = Encoder.HtmlEncode(returnType);
                callback = Encoder.HtmlEncode(callback);

                AddResultToProvisioningResponseStream(templates, returnType, callback);
            }

        }

        [WebMethod]
        [ScriptMethod(UseHttpGet = true)]
        [TraceExtension]
        public void GetManagedPaths(string webAppUrl, string returnType, string callback)
        {
            // The list carries either the managed paths returned for the web application or a
            // single error message, and the client receives both through the same array shape.
            List<string> errors = new List<string>();
            // Validate if the URL provided for Web Application is valid
            StringBuilder xsb = new StringBuilder();

            try
            {
                // A malformed address makes new Uri throw and lands in the catch block, so it gets
                // the same message as an address that parses but matches no web application.
                if (SPWebApplication.Lookup(new Uri(webAppUrl)) != null)
                {
                    errors = CPProvisioning.GetWapMappedPaths(webAppUrl);
                }
                else
                {
                    errors.Add("Error: Web application address is invalid");
                }
            }
            catch
            {
                errors.Add("Error: Web application address is invalid");
            }
            finally
            {
                returnType = Encoder.HtmlEncode(returnType);
                callback = Encoder.HtmlEncode(callback);

                AddResultToProvisioningResponseStream(errors, returnType, callback);
            }
        }

        [WebMethod]
        [ScriptMethod(UseHttpGet = true)]
        [TraceExtension]
        public void MakeEndUserProvisioningRequest(string name, string description, string templateType, 
            string templateId, string url, string poPrimaryAdmin, string poPrimaryAdminEmail, 
            string poSecondaryAdmin, string requesterName, string requesterEmail, string returnType, string callback)
        {
            // The result object is created up front so that the catch block has an instance to put
            // the error text on.
            ProvisioningResults result = new ProvisioningResults();
            try
            {
                result = CPProvisioning.MakeProvisioningRequest(name, description, url, templateType,
                       templateId, poPrimaryAdmin, poPrimaryAdminEmail,
                       poSecondaryAdmin, requesterName, requesterEmail);

            }
            catch (Exception ex)
            {
                // The exception message goes back to the caller inside error, while the full stack
                // trace is written only to the trace log.
                result.error = "Error occurred when placing the provisioning request. " + ex.Message + ". Please contact your SharePoint administrator for further details.";
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when placing end user provisioning request: " + ex.Message + " Trace: " + ex.StackTrace, PolicyActions.PolicyTraceSwitch);
            }
            returnType = Encoder.HtmlEncode(returnType);
            callback = Encoder.HtmlEncode(callback);

            AddResultToProvisioningResponseStream(result, returnType, callback);
        }

        /// <summary>
        /// Builds callback(json); from the serialized result. For example, callback cb and result
        /// Success give cb("Success");. A returnType of text, in any letter case, selects
        /// text/plain; any other value selects application/javascript.
        /// </summary>
        private void AddResultToProvisioningResponseStream(object result, string returnType, string callback)
        {
            StringBuilder resultScript = new StringBuilder();
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            resultScript.Append(callback + "(");
            resultScript.Append(serializer.Serialize(result));
            resultScript.Append(");");

            string contentType = (returnType.ToLower() == "text") ? "text/plain" : "application/javascript";

            // Clearing drops anything already buffered, so the script is the only body. End then
            // stops further page processing once it is written.
            Context.Response.Clear();
            Context.Response.ContentType = contentType;

            Context.Response.Write(resultScript.ToString());
            Context.Response.End();
        }
    }
}
