/*
 * Extension helpers for SharePoint objects: they classify a user by SID, choose an icon path for a
 * web, build a readable template label, and check a site's outbound email settings. Each works
 * only on the object it extends and returns a plain value.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Net.Mail;
using System.Security.Principal;
using Microsoft.Win32;
using Belvovan.CPCommon;

namespace Belvovan.Core.Logic.Operations.Support
{
    public static class CPExtentionsC
    {
        /// <summary>
        /// Check Sid is not president on pure claim user, 
        /// not that it's windows user, some windows user created through claim level may not have Sid?
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool IsWindowsUser(this SPUser user)
        {
            // A user counts as a Windows user exactly when Sid is non-empty.
            return string.IsNullOrEmpty(user.Sid) == false;
        }

        public static string getWebImage(this SPWeb web)
        {
            // The root web is tested first, so a root web with unique permissions still gets the
            // root icon.
            if (web.IsRootWeb)
                return "images/site_root.png";
            else if (web.HasUniqueRoleAssignments)
                return "images/site_notinherited.png";
            else
                return "images/Site.png";
        }

        public static string getWebTemplate(this SPWeb spweb)
        {
            string WebTemplate = string.Empty;

            if (spweb != null)
            {
                // The label starts as the template name and configuration, such as STS#0, which is
                // also the key into the template collections.
                string webTemplateStr = spweb.WebTemplate + "#" + spweb.Configuration;
                SPWebTemplateCollection webTemplateCollection = spweb.Site.GetWebTemplates(spweb.Language);
                if (webTemplateCollection.Count > 0)
                {
                    try
                    {
                        // Indexing throws when the key is not a standard template. The catch then
                        // retries against custom templates, and if that also fails the label is
                        // left without a title.
                        webTemplateStr += " (" + webTemplateCollection[webTemplateStr].Title + ")";
                    }
                    catch
                    {
                        try
                        {
                            webTemplateCollection = spweb.Site.GetCustomWebTemplates(spweb.Language);
                            if (webTemplateCollection.Count > 0)
                            {
                                webTemplateStr += " (" + webTemplateCollection[webTemplateStr].Title + ")";
                            }
                        }
                        catch { }
                    }
                }
                WebTemplate = webTemplateStr;
            }

            return WebTemplate;
        }

        public static string checkForOutboundEmailSettings(this SPSite sitein)
        {
            string checkText = "";
            // Opens a separate SPSite by ID, which the using block disposes, and leaves the
            // caller's object untouched.
            using (SPSite site = new SPSite(sitein.ID))
            {
                try
                {
                    // Only whether reading the address throws matters here; the value itself is
                    // not used.
                    var serveraddress = site.WebApplication.OutboundMailServiceInstance.Server.Address;
                }
                catch { checkText = "Email Server Address not found (WebApplication.OutboundMailServiceInstance.Server.Address). "; }

                try
                {
                    var sendas = site.WebApplication.OutboundMailSenderAddress;
                    if (string.IsNullOrEmpty(site.WebApplication.OutboundMailSenderAddress))
                        checkText += "OutboundMailSenderAddress not found.";
                }
                catch { checkText += "WebApplication.OutboundMailSenderAddress not found."; }

            }
            // An empty string means both settings were found. Otherwise the text names each
            // setting that was not found.
            return checkText;
        }

    }
}
