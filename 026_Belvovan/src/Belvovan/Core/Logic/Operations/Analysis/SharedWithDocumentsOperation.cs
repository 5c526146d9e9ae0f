/*
 * Builds one report row per site collection holding the owner's login and display name, the root
 * web's ID and counts of shared and total items. ProcessAuxilliary decides whether item
 * permissions are examined. ProcessSiteCollectionReport records the owner through SetUserInfo
 * before ProcessWebSite fills the row, because the row reads those fields. When permissions are
 * examined, each document library of the root web goes to ProcessDocumentLibray, which adds to
 * both counters by reference. CamlQueryListItems builds a recursive item query and IsShared checks
 * an item's role assignments.
 */
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.Datalayer;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using galsaRio.Logic;
using ControlPoint.ThirdPartyWrapper;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.CPCommon;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Administration;
using System.Diagnostics;

namespace Belvovan.Core.Logic.Operations.Analysis
{
        public partial class SharedWithDocumentsOperation : OperationBase
        {

            Dictionary<string, bool> users;
            string loginName;
            string userName;

            /// <summary>
            /// Set only by ProcessAuxilliary; it stays false, so no library is scanned, unless
            /// exactly one argument equal to "True" arrived.
            /// </summary>
            bool getTtemPermissions;

                     private List<string> allowedWebs = new List<string>();
 
            public SharedWithDocumentsOperation() : base()
            {                       
                this.ProcessCommonAux = true;              
                users = new Dictionary<string, bool>(); 
                 loginName = "";
                userName = "";

                
            }

            /// <summary>
            /// A null web leaves the row untouched; otherwise the row is always filled, with zero
            /// counts when permissions are not examined.
            /// </summary>
            public void ProcessWebSite(IxcCPWeb iWeb, ref DataRow workRow)
            {
                
               if(iWeb != null)
                {
                    
      
                    // Both counters start at zero for each web and go by reference, so every
                    // library adds to the same totals.
                    int sharedItemsCount = 0;
                    int totalItemsCount = 0;
   
                    if (getTtemPermissions)
                    {
                        // Only lists for which isLibrary returns true are scanned.
                        var docLibraries = iWeb.Lists.Where(l => l.isLibrary());
                        foreach (var item in docLibraries)
                        {
                            // A failing library is logged and skipped; whatever it added to the
                            // counters before throwing stays in the totals.
                            try
                            {
                                this.ProcessDocumentLibray(item, ref workRow, ref sharedItemsCount,ref totalItemsCount);

                            }
                            catch(Exception ex)
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Error at to proccess List Library " + ex.ToString(), Traverse.TraverseTimingSwitch);
                            }                           
                        }
                    }
                    // Owner fields come from the last SetUserInfo call, so they are empty
                    // if this site collection has no client-side owner.
                    workRow["USER"] = loginName;
                    workRow["USERNAME"] = userName;
                    workRow["SHAREDITEMS"] = sharedItemsCount;
                    workRow["TOTALITEMS"] = totalItemsCount;
                    workRow["WEBGUID"] = iWeb.ID.ToString();

                }
            }

            /// <summary>
            /// Builds CAML View XML with recursive scope, an optional field list, an optional
            /// FSObjType filter and a row limit; for rowLimit 100, fileSystemObject 0 and field
            /// Title it yields &lt;View Scope="RecursiveAll"&gt;&lt;ViewFields&gt;&lt;FieldRef
            /// Name="Title"
            /// /&gt;&lt;/ViewFields&gt;&lt;Query&gt;&lt;Where&gt;&lt;Eq&gt;&lt;FieldRef
            /// Name="FSObjType" /&gt;&lt;Value
            /// Type="Integer"&gt;0&lt;/Value&gt;&lt;/Eq&gt;&lt;/Where&gt;&lt;/Query&gt;&lt;RowLimit&gt;100&lt;/RowLimit&gt;&lt;/View&gt;.
            /// </summary>
            private CamlQuery CamlQueryListItems(int rowLimit,  int fileSystemObject, params string[] viewFields)
            {
                CamlQuery query = new CamlQuery();
                StringBuilder xmlQuery = new StringBuilder();
                XmlWriter xmlWriter = XmlWriter.Create(xmlQuery, new XmlWriterSettings() { OmitXmlDeclaration = true });
                xmlWriter.WriteStartElement("View");
                xmlWriter.WriteAttributeString("Scope", "RecursiveAll");
                // Null or empty names are skipped, yet the ViewFields element is still written for
                // a non-empty array even when every entry is skipped.
                if (viewFields != null && viewFields.Length > 0)
                {
                    xmlWriter.WriteStartElement("ViewFields");
                    foreach (string fieldRef in viewFields)
                    {
                        if (!string.IsNullOrEmpty(fieldRef))
                        {
                            xmlWriter.WriteStartElement("FieldRef");
                            xmlWriter.WriteAttributeString("Name", fieldRef);
                            xmlWriter.WriteEndElement();
                        }
                    }
                    xmlWriter.WriteEndElement();
                }
                // Any other value, such as 2 or -1, writes no Query element, so items of every
                // object type come back.
                if (fileSystemObject == 0 || // Documents
                    fileSystemObject == 1) // Folders
                {
                    xmlWriter.WriteStartElement("Query");
                    xmlWriter.WriteStartElement("Where");
                    xmlWriter.WriteStartElement("Eq");
                    xmlWriter.WriteStartElement("FieldRef");
                    xmlWriter.WriteAttributeString("Name", "FSObjType");
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("Value");
                    xmlWriter.WriteAttributeString("Type", "Integer");
                    xmlWriter.WriteValue(fileSystemObject.ToString());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteElementString("RowLimit", rowLimit.ToString());
                xmlWriter.WriteEndElement();

                // Closing flushes the writer into the StringBuilder, so the XML is complete only
                // after this call.
                xmlWriter.Close();
                query.ViewXml = xmlQuery.ToString();

                return query;
            }

            /// <summary>
            /// Returns true at the first role assignment with a role definition binding whose name
            /// GrantsSharing accepts; an item with no assignments counts as not shared.
            /// </summary>
            private static bool IsShared(ListItem item)
            {
                bool shared = false;

                foreach (RoleAssignment role in item.RoleAssignments)
                {
                    var rolDefinition = role.RoleDefinitionBindings.ToList();

                    var countRol = rolDefinition.Where(rol => GrantsSharing(rol.Name)).Count();
                    if (countRol > 0)
                    {
                        shared = true;
                        break;
                    }
                }

                return shared;
            }

            

            /// <summary>
            /// Always returns true, even when SetUserInfo or ProcessWebSite throws; the exception
            /// is only logged and the row keeps whatever was written before it.
            /// </summary>
            public override bool ProcessSiteCollectionReport(IxcCPSite iSite, ref DataRow workRow, SPLevel level)
            {
                try
                {
                    this.SetUserInfo(iSite);
                    this.ProcessWebSite(iSite.RootWeb, ref workRow);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Error at to proccess SiteCollection" + ex.ToString(), Traverse.TraverseTimingSwitch);
                }

                return true;
            }

            /// <summary>
            /// Only an array of exactly one element changes the flag, and the comparison is
            /// case-sensitive, so "true" turns it off; any other array leaves the previous value.
            /// Always returns null.
            /// </summary>
            public override List<string> ProcessAuxilliary(string[] sAuxilliary)
            {
                if (sAuxilliary != null && sAuxilliary.Count() == 1)
                {
                    this.getTtemPermissions = sAuxilliary[0].Equals("True");
                }

                return null;
            }


            /// <summary>
            /// The fields are instance state reused across site collections, so resetting them
            /// first keeps one site's owner out of the next row.
            /// </summary>
            private void SetUserInfo(IxcCPSite iSite)
            {
                // Only a client-side owner is read; otherwise the login and display name are
                // left empty.
                loginName = "";
                userName = "";
                CPUserClient cpProp = iSite.Owner as CPUserClient;
                if (cpProp != null)
                {
                    loginName = CoreSPCompatible.DeClaimName(iSite.RootWeb, cpProp.Login);
                    userName = cpProp.DisplayName;
                 }

          }


    }
}
