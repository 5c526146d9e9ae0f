/*
 * Installs the assemblies listed in a prerequisites file into the GAC when the feature is
 * installed, and backs up web.config on activation. It can also queue this product's web.config
 * entries for a web application. ApplyConfigurationChanges drives the web.config work: it loads
 * the Default zone web.config into the static configDocument, backs it up, then runs each
 * Add…Entry method. Each of those asks CheckIfNodeExists whether its node is present and, if not,
 * appends an SPWebConfigModification to the static cfgModifications list and sets isModified.
 * SaveConfigChanges then registers and applies the list. Every queued modification carries
 * OWNERVALUE as its owner, which is how RemoveConfiguration later finds and removes exactly these
 * entries.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.IO;
using TalvoNex.SharePoint.Diagnostics;
using Belvovan.CPCommon;
using System.EnterpriseServices.Internal;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Belvovan.evdeRel
{
    class DiscoveryFeatureReceiver : DiscoveryFeatureReceiverBase
    {   
        /// <summary>
        /// Owner tag stamped on every modification this class queues. RemoveConfiguration removes
        /// only entries whose Owner equals this text, so changing it would leave entries registered
        /// under the old value behind.
        /// </summary>
        static string OWNERVALUE = "BelvovanControlPoint";
        /// <summary>
        /// bool.ToString gives "True" and "False", so lowering yields "true" and "false". That is
        /// the casing written into attribute values and used in the existence checks.
        /// </summary>
        static string trueString = true.ToString().ToLower();
        static string falseString = false.ToString().ToLower();
        /// <summary>
        /// Set to true by each Add…Entry method that queues a modification.
        /// ApplyConfigurationChanges checks it to decide whether to call SaveConfigChanges, which
        /// itself returns early when the list is empty.
        /// </summary>
        static bool isModified = false;
        /// <summary>
        /// Short and assembly-qualified type names of the ASP.NET session state module. Both forms
        /// are accepted when checking for an existing module registration.
        /// </summary>
        static string SessionStateModule = "System.Web.SessionState.SessionStateModule";
        static string SessionStateModule_FullName = "System.Web.SessionState.SessionStateModule, System.Web, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
        /// <summary>
        /// Modifications queued for the web application currently being processed, handed to
        /// SaveConfigChanges in the order they were added.
        /// </summary>
        private static List<SPWebConfigModification> cfgModifications = new List<SPWebConfigModification>();


        /// <summary>
        /// The GAC step runs before the base handler. If any listed assembly fails to install, the
        /// base FeatureInstalled is never reached and the wrapped exception stops the install.
        /// </summary>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            try
            {
                MoveCPAssembliesToGAC();
                base.FeatureInstalled(properties);
            }
            catch (Exception ex)
            {
                // MoveCPAssembliesToGAC already logs and wraps its own failures. A GAC failure is
                // therefore logged a second time here and arrives wrapped twice, with the assembly
                // path in the inner message.
                Logging.LogMessage
                                        (
                                            "BelvovanLog",
                                            "Error",
                                            "Failed to install third party assemblies into GAC." + ex.ToString()
                                        );
                throw new Exception("BelvovanDiscoveryFeature-FeatureInstalled: Failed to install third party assemblies into GAC *** ", ex);
            }
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            
            try
            {
                base.FeatureUninstalling(properties);
            }
            catch (Exception ex)
            {
                Logging.LogException(
                                        "BelvovanLog",
                                        ex
                                    );
                throw new Exception("BelvovanDiscoveryFeature-DeActivation: failed", ex);
            }            
        }
        /// <summary>
        /// Each line of PrerequisiteFiles.txt names a file under the versioned LAYOUTS\Belvovan\bin
        /// folder. The ".sav" text is stripped from that name, the file is renamed to the stripped
        /// name, installed to the GAC, and renamed back. For example, "Foo.dll.sav" becomes
        /// "Foo.dll" for the install and then returns to "Foo.dll.sav".
        /// </summary>
        private static void MoveCPAssembliesToGAC()
        {
            string line = "";
            string savedPath = "";
            string assemblyPath = "";
            try
            {
                // The relative path passed in ends in a backslash, and the code appends file names
                // to the result directly, relying on that trailing separator.
                string strSPPath = SPUtility.GetVersionedGenericSetupPath(@"TEMPLATE\LAYOUTS\Belvovan\bin\", 15);

                Logging.LogMessage
                                        (
                                            "BelvovanLog",
                                            "Error",
                                            "Enter MoverCPAssembliesToGAC"
                                        );
                // One Publish instance from System.EnterpriseServices.Internal performs every GAC
                // install in the loop below.
                Publish publish = new Publish();
                // When the list file is absent, nothing is installed and no error is raised, so
                // FeatureInstalled goes on to the base handler.
                if (System.IO.File.Exists(strSPPath + @"PrerequisiteFiles.txt"))
                {
                    using (StreamReader sr = new StreamReader(strSPPath + @"PrerequisiteFiles.txt"))
                    {
                        // Lines are handled in file order, and the first failure ends the loop.
                        // Assemblies listed earlier stay in the GAC, and later ones are not
                        // attempted.
                        while ((line = sr.ReadLine()) != null)
                        {                                              
                            savedPath = strSPPath + line;
                            // Replace removes every occurrence of ".sav", not only a trailing one.
                            // A line without ".sav" gives assemblyPath equal to savedPath, so the delete
                            // below removes the file itself and the move that follows throws.
                            assemblyPath = savedPath.Replace(".sav", String.Empty);

                            // File.Move throws when its destination already exists, so any file
                            // already carrying the target name is deleted first.
                            if (File.Exists(assemblyPath) )
                            {                               
                                File.Delete(assemblyPath);
                            }                            
                            File.Move(savedPath, assemblyPath);       
                            // If the install throws, the file is renamed back to its saved name
                            // before the exception continues to the outer catch. The folder
                            // therefore keeps its .sav names even on failure.
                            try
                            {
                                publish.GacInstall(assemblyPath);
                            }
                            catch
                            {
                                File.Move(assemblyPath, savedPath);
                                throw;
                            }
                            Logging.LogMessage
                                           (
                                               "BelvovanLog",
                                               "Error",
                                               "Third party assmebly " +assemblyPath + " loaded into the GAC."
                                           );                                      
                            // Restores the saved name after a successful install, so the folder
                            // looks as it did before and a later install run finds the same .sav
                            // files.
                            File.Move(assemblyPath, savedPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogException
                                        (
                                            "BelvovanLog",
                                            ex
                                        );
                // assemblyPath holds the last file attempted, so the message names the assembly that
                // failed.
                throw new Exception("BelvovanDiscoveryFeature-FeatureInstalled: Failed to install third party assemblies into GAC *** " + assemblyPath, ex);
            }
        }

        /// <summary>
        /// The base handler runs first. The backup happens only afterwards, and only for a web
        /// application that CPFeatureCommon.IsControlPointWAPInPropertyBag accepts.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {            
            try
            {
                base.FeatureActivated(properties);
                SPWebApplication wap = properties.Feature.Parent as SPWebApplication;
                if (CPFeatureCommon.IsControlPointWAPInPropertyBag(wap))
                {
                    // A failed backup is only logged at Verbose; activation still completes
                    // normally.
                    if (!BackupWebConfig(wap))
                    {
                        Logging.LogMessage
                                            (
                                                "BelvovanLog",
                                                "Verbose",
                                                "Cannot Backup web.config : " + wap.Name
                                            );
                    }
                }
            }   
            catch (Exception ex)
            {
                Logging.LogException(
                                        "BelvovanLog",
                                        ex
                                    );
                throw new Exception("BelvovanDiscoveryFeature-Activation: failed", ex);
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                base.FeatureDeactivating(properties);
            }
            catch (Exception ex)
            {
                Logging.LogException(
                                        "BelvovanLog",
                                        ex
                                    );
                throw new Exception("BelvovanDiscoveryFeature-Deactivation: failed", ex);
            }
        }

        //Used to Apply the web.config modifications for the ControlPoint product
        public static void ApplyConfigurationChanges(SPWebApplication oWap)
        {
            
            try
            {
                // The order here matters. The system.diagnostics entry is queued before the
                // switches entry, and the switches entry before the individual switch entries, so
                // each parent sits ahead of its children in cfgModifications. Every check reads
                // the loaded file, not the pending list, so on a file without system.diagnostics
                // all three levels are queued in one run.
                List<System.Action<SPWebApplication>> applyConfigs = new List<System.Action<SPWebApplication>>() 
                {
                    (w) => { AddSafeControlEntry(w); },
                    (w) => { AddSessionStateEntry(w); },
                    (w) => { AddSessionStateModuleEntry(w); },
                    (w) => { AddPagesEnableSessionStateEntry(w); },
                    (w) => { AddWebServerModuleSessionEntry(w); },
                    (w) => { AddWebServerHandlerTelerikReportViewerEntry(w); },
                    (w) => { AddSystemDiagnosticsEntry(w); },
                    (w) => { AddSystemDiagnosticsSwitchEntry(w); },
                    (w) => { AddSystemDiagnosticsSwitchNameEntry(w); },
                };

                // Pending modifications and the cached web.config are reset for each call.
                // isModified is not reset.
                cfgModifications = new List<SPWebConfigModification>();
                configDocument = null;

                // This loads this web application's web.config that CheckIfNodeExists reads.
                // If the load fails, every check reports the node as existing and nothing gets
                // queued.
                GetConfigAsXDocument(oWap);

                // The backup must succeed before anything is queued. On failure the method returns
                // with cfgModifications still empty and the web application's registered
                // modifications unchanged.
                if (!BackupWebConfig(oWap))
                {
                    Logging.LogMessage
                                    (
                                        "BelvovanLog",
                                        "Verbose",
                                        "Cannot Backup web.config : " + oWap.Name
                                    );
                    return;
                }

                // Each delegate may append to cfgModifications and set isModified; none of them
                // writes to web.config or to the web application itself.
                foreach (System.Action<SPWebApplication> applyConfig in applyConfigs)
                {
                    applyConfig(oWap);
                }

                // isModified can still be true from an earlier call, so this branch may run with
                // nothing queued for this web application. In that case SaveConfigChanges returns
                // at once without an update.
                if (isModified)
                {
                    SaveConfigChanges(oWap);

                    Logging.LogMessage
                                        (
                                            "BelvovanLog",
                                            "Verbose",
                                            "Web.config has been updated : " + oWap.Name
                                        );
                }
            }
            catch (Exception ex)
            {
                // Errors are logged at Verbose and swallowed. Callers get no exception and cannot
                // tell from the call whether web.config changed.
                Logging.LogMessage
                                        (
                                            "BelvovanLog",
                                            "Verbose",
                                            "There was an error while updating the Web.config : " + ex.Message
                                        );
            }

        }

        /// <summary>
        /// Writes a copy of the Default zone's web.config beside the original, named from the
        /// current time, e.g. web_belvovancp_2014_3_7_9_5_2.bak. Date parts are not zero-padded, and
        /// two backups within the same second overwrite each other. Any failure returns false.
        /// </summary>
        private static bool BackupWebConfig(SPWebApplication oWap)
        {
            
            try
            {
                string strRuleMaintenanceSitePath = oWap.GetIisSettingsWithFallback(SPUrlZone.Default).Path.ToString();
                string file = strRuleMaintenanceSitePath + @"\web.config";
                string[] bakValues = { "web", "belvovancp", DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString(), DateTime.Now.Hour.ToString(), DateTime.Now.Minute.ToString(), DateTime.Now.Second.ToString() };
                string bakFile = string.Format(@"{0}\{1}.bak", strRuleMaintenanceSitePath, string.Join("_", bakValues));
                
                // The copy is parsed and re-serialized through XDocument rather than copied byte
                // for byte. The XML content matches, but whitespace and formatting may differ, and
                // a web.config that fails to parse makes the backup return false.
                XDocument doc = XDocument.Load(file);
                doc.Save(bakFile);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            

        }

        /// <summary>
        /// Src values for which AddSafeControlEntry ensures a SafeControl entry. Each one is
        /// checked and queued on its own.
        /// </summary>
        private static string[] safeControlEntries =
        {
            "~/_layouts/Belvovan/MasterPages/*"  , "~/_layouts/Belvovan/UserControls/*"
        };
        private static void AddSafeControlEntry(SPWebApplication oWap)
        {
            string safeControlValueFormat = "<SafeControl Src='{0}' IncludeSubFolders='{1}' Safe='{2}' AllowRemoteDesigner='{3}' SafeAgainstScript='{4}' />";
            string safeControlNameFormat = "SafeControl[@Src='{0}'][@IncludeSubFolders='{1}'][@Safe='{2}'][@AllowRemoteDesigner='{3}'][@SafeAgainstScript='{4}']";

            foreach (string value in safeControlEntries)
            {
                // Existence is tested on Src alone, so an entry with this Src but different
                // attribute values counts as present and is left unchanged.
                if (!CheckIfNodeExists("configuration/SharePoint/SafeControls/SafeControl[@Src='{0}']", value))
                {
                    SPWebConfigModification mod = new SPWebConfigModification();
                    mod.Path = "configuration/SharePoint/SafeControls";
                    mod.Name = string.Format(safeControlNameFormat, value, trueString, trueString, trueString, trueString);// NOTE Name is only applicable for SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode but is used for xPath for finding existing entries. 
                    mod.Value = string.Format(safeControlValueFormat, value, trueString, trueString, trueString, trueString);
                    mod.Owner = OWNERVALUE;
                    mod.Sequence = 0;
                    mod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
                    cfgModifications.Add(mod);

                    isModified = true;
                }
            }
        }

        private static void AddSessionStateEntry(SPWebApplication oWap)
        {
            // Any existing sessionState element blocks this entry, whatever its mode, timeout or
            // cookieless settings.
            if (CheckIfNodeExists("configuration/system.web/sessionState", null))
            {
                return;
            }

            string modValue = "<sessionState mode='{0}' timeout='{1}' cookieless='{2}' />";
            string modName = "sessionState[@mode='{0}'][@timeout='{1}'][@cookieless='{2}']";

            SPWebConfigModification mod = new SPWebConfigModification();
            mod.Path = "configuration/system.web";
            // The number 60 formats as '60', so Name is
            // sessionState[@mode='InProc'][@timeout='60'][@cookieless='false'], mirroring the
            // element in Value.
            mod.Name = string.Format(modName, "InProc", 60, falseString);
            mod.Value = string.Format(modValue, "InProc", 60, falseString);
            mod.Owner = OWNERVALUE;
            mod.Sequence = 0;
            mod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            cfgModifications.Add(mod);

            isModified = true;
        }
        private static void AddSessionStateModuleEntry(SPWebApplication oWap)
        {
            bool skip = false;
            // An httpModules add element whose type is either module name counts as present.
            // CheckIfNodeExists also tries each name in lower and upper case.
            foreach (string nameTypeValue in new string[] { SessionStateModule, SessionStateModule_FullName })
            {
                if (CheckIfNodeExists("configuration/system.web/httpModules/add[@type='{0}']", nameTypeValue))
                {
                    skip = true;
                    break;
                }
            }

            if (skip) { return; }

            string modValue = "<add name='{0}' type='{1}' />";
            string modName = "add[@name='{0}'][@type='{1}']";

            SPWebConfigModification mod = new SPWebConfigModification();
            mod.Path = "configuration/system.web/httpModules";
            // This entry is named Session and uses the short type name. The system.webServer entry
            // in AddWebServerModuleSessionEntry instead uses SessionState and the
            // assembly-qualified name.
            mod.Name = string.Format(modName, "Session", SessionStateModule);
            mod.Value = string.Format(modValue, "Session", SessionStateModule);
            mod.Owner = OWNERVALUE;
            mod.Sequence = 0;
            mod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            cfgModifications.Add(mod);

            isModified = true;
        }

        private static void AddAssemblyEntry(SPWebApplication oWap)
        {
            string[] keyValues = { @"Microsoft.ReportViewer.Common, Version=11.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91", @"Microsoft.ReportViewer.WebForms, Version=11.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91" };
            string modValue = "<add assembly='{0}' />";
            string modName = "add[@assembly='{0}']";

            // Each ReportViewer assembly is checked and queued separately, so a web.config that
            // already lists one of the two gets only the other.
            foreach (string value in keyValues)
            {
                if (!CheckIfNodeExists("configuration/system.web/compilation/assemblies/add[@assembly='{0}']", value))
                {
                    SPWebConfigModification mod = new SPWebConfigModification();
                    mod.Path = "configuration/system.web/compilation/assemblies";
                    mod.Name = string.Format(modName, value);// NOTE Name is only applicable for SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode but is used for xPath for finding existing entries. 
                    mod.Value = string.Format(modValue, value);
                    mod.Owner = OWNERVALUE;
                    mod.Sequence = 0;
                    mod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
                    cfgModifications.Add(mod);

                    isModified = true;
                }
            }
        }

        private static void AddBuildProvidersExtensionEntry(SPWebApplication oWap)
        {
            // Presence is decided by the .rdlc extension alone. An existing provider for that
            // extension with another type is kept as is.
            if (CheckIfNodeExists("configuration/system.web/compilation/buildProviders/add[@extension='.rdlc']", null))
            {
                return;
            }

            string reportBuildProviderExtensionKey = @".rdlc";
            string reportBuildProviderExtensionValue = @"Microsoft.Reporting.RdlBuildProvider, Microsoft.ReportViewer.Common, Version=11.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";
            string modValue = "<add extension='{0}' type='{1}' />";
            string modName = "add[@extension='{0}'][@type='{1}']";

            SPWebConfigModification mod = new SPWebConfigModification();
            mod.Path = "configuration/system.web/compilation/buildProviders";
            mod.Name = string.Format(modName, reportBuildProviderExtensionKey, reportBuildProviderExtensionValue);// NOTE Name is only applicable for SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode but is used for xPath for finding existing entries. 
            mod.Value = string.Format(modValue, reportBuildProviderExtensionKey, reportBuildProviderExtensionValue);
            mod.Owner = OWNERVALUE;
            mod.Sequence = 0;
            mod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            cfgModifications.Add(mod);

            isModified = true;
        }

        private static void AddPagesEnableSessionStateEntry(SPWebApplication oWap)
        {
            // Cannot dynamically create new ACS_Attributes in pages node if it doesn't exist.
            if (CheckIfNodeExists("configuration/system.web/pages[@enableSessionState='{0}']", trueString))
            {
                return;
            }

            // The two-argument constructor sets Name to the attribute name and Path to the element
            // XPath. With EnsureAttribute, enableSessionState on the pages element is set to true
            // whether it is currently false or missing.
            SPWebConfigModification mod = new SPWebConfigModification("enableSessionState", "configuration/system.web/pages");
            mod.Owner = OWNERVALUE;
            mod.Sequence = 0;
            mod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute;
            mod.Value = trueString;
            cfgModifications.Add(mod);

            isModified = true;
        }

        private static void AddWebServerModuleSessionEntry(SPWebApplication oWap)
        {
            bool skip = false;
            // Same check as for httpModules, but under system.webServer/modules: either module
            // name, in any of the three casings, means the module is already registered.
            foreach (string nameValue in new string[] { SessionStateModule, SessionStateModule_FullName })
            {
                if (CheckIfNodeExists("configuration/system.webServer/modules/add[@type='{0}']", nameValue))
                {
                    skip = true;
                    break;
                }
            }

            if (skip) { return; }


            string moduleName = "SessionState";
            string modValue = "<add name='{0}' type='{1}' />";
            string modName = "add[@name='{0}'][@type='{1}']";

            SPWebConfigModification mod = new SPWebConfigModification();
            mod.Path = "configuration/system.webServer/modules";
            mod.Name = string.Format(modName, moduleName, SessionStateModule_FullName);// NOTE Name is only applicable for SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode but is used for xPath for finding existing entries. 
            mod.Value = string.Format(modValue, moduleName, SessionStateModule_FullName);
            mod.Owner = OWNERVALUE;
            mod.Sequence = 0;
            mod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            cfgModifications.Add(mod);

            isModified = true;
        }

        private static void AddWebServerHandlerReportViewerEntry(SPWebApplication oWap)
        {
            string path = "configuration/system.webServer/handlers";
            string handlerName = "ReportViewerWebControl";
            string handlerType = @"Microsoft.Reporting.WebForms.HttpHandler, Microsoft.ReportViewer.WebForms, Version=11.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";

            if (CheckIfNodeExists("configuration/system.webServer/handlers/add[@type='{0}']", handlerType))
            {
                return;
            }

            SPWebConfigModification mod = new SPWebConfigModification();
            // Path selects the handler element named ReportViewerWebControl, and Name is the
            // attribute to set. EnsureAttribute therefore changes that handler's type rather than
            // adding a new handler.
            mod.Path = string.Format("{0}/add[@name='{1}']", path, handlerName);
            mod.Name = "type";
            mod.Value = handlerType;
            mod.Owner = OWNERVALUE;
            mod.Sequence = 0;
            mod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute;
            cfgModifications.Add(mod);

            isModified = true;
        }

        private static void AddWebServerHandlerTelerikReportViewerEntry(SPWebApplication oWap)
        {
            string path = "configuration/system.webServer/handlers";
            string handlerName = "Telerik.ReportViewer.axd_*";
            string handlerType = @"Telerik.ReportViewer.WebForms.HttpHandler, Telerik.ReportViewer.WebForms, Version=8.2.14.1027, Culture=neutral, PublicKeyToken=a9d7983dfcc261be";

            if (CheckIfNodeExists("configuration/system.webServer/handlers/add[@type='{0}']", handlerType))
            {
                return;
            }

            // EnsureAttribute can only update an element that already exists. When no handler with
            // this name is present, nothing is queued.
            if (!CheckIfNodeExists("configuration/system.webServer/handlers/add[@name='{0}']", handlerName))
            {
                return;
            }

            SPWebConfigModification mod = new SPWebConfigModification();
            // Path becomes
            // configuration/system.webServer/handlers/add[@name='Telerik.ReportViewer.axd_*']. An
            // existing handler with that name and any other type gets its type rewritten to the
            // value above.
            mod.Path = string.Format("{0}/add[@name='{1}']", path, handlerName);
            mod.Name = "type";
            mod.Value = handlerType;
            mod.Owner = OWNERVALUE;
            mod.Sequence = 0;
            mod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute;
            cfgModifications.Add(mod);

            isModified = true;
        }

        private static void AddSystemDiagnosticsEntry(SPWebApplication oWap)
        {
            if (CheckIfNodeExists("configuration/system.diagnostics", null))
            {
                return;
            }

            SPWebConfigModification mod = new SPWebConfigModification();
            mod.Path = @"configuration";
            // For EnsureChildNode, Name is the XPath, relative to Path, that finds the node. Here
            // it finds configuration/system.diagnostics, and the empty element in Value is written
            // only when that lookup fails.
            mod.Name = "system.diagnostics";
            mod.Value = "<system.diagnostics />";
            mod.Owner = OWNERVALUE;
            mod.Sequence = 0;
            mod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            cfgModifications.Add(mod);

            isModified = true;
        }

        private static void AddSystemDiagnosticsSwitchEntry(SPWebApplication oWap)
        {
            if (CheckIfNodeExists("configuration/system.diagnostics/switches", null))
            {
                return;
            }

            SPWebConfigModification mod = new SPWebConfigModification();
            mod.Path = @"configuration/system.diagnostics";
            mod.Name = "switches";
            mod.Value = "<switches />";
            mod.Owner = OWNERVALUE;
            mod.Sequence = 0;
            mod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            cfgModifications.Add(mod);

            isModified = true;
        }

        private static void AddSystemDiagnosticsSwitchNameEntry(SPWebApplication oWap)
        {
            string modValue = "<add name='{0}' value='{1}' />";
            string modName = "add[@name='{0}'][@value='{1}']";
            // Switch names paired with the value each is given. Keys must stay distinct, because a
            // duplicate key in this initializer throws ArgumentException when the method runs.
            Dictionary<string, string> kvp = new Dictionary<string, string>()
            {
                { "Navigation", "1" },
                { "NavigationTiming", "1" },
                { "TraverseTiming", "1" },
                { "TraverseDetails", "1" },
                { "DataTiming", "1" },
                { "SPAccessSwitch", "1" },
                { "xcPageSwitch", "1" },
                { "SPActDirGroupUser", "1" },
                { "Scheduling", "1" },
                { "SPGroupManagementSwitch", "1" },
                { "WCFTrace", "1" },
                { "Policy", "1" },
                { "SiteActions", "1" },
                { "Silverlight", "1" },
                { "ListsProcessing", "1" },
                { "PermittedUsersSwitch", "1" },
                { "EventLog", "0" },
                { "GeneralTrace", "3" },
                { "Archive Audit Log", "1" },
                { "Comprehensive User Report", "1" },
                { "Error Loading AuditLogAppSettings", "1" }, 
                { "GetAuditLogSettings Error", "1" },
                { "MetaDataSwitch", "1" },
                { "PowerShell", "1" },
                { "Set List Properties", "1" },
                { "SocialActivityAnalysisSwitch", "1" },
                { "SensitiveDocumentActivitySwitch", "1" },
                { "SPObjectProperties", "1" },
                { "StatsList", "1" },
                { "Database Recovery", "1" }
            };

            foreach (KeyValuePair<string, string> kv in kvp)
            {
                // Only the switch name is checked, so a switch that already exists with a
                // different value keeps that value.
                if (!CheckIfNodeExists("configuration/system.diagnostics/switches/add[@name='{0}']", kv.Key))
                {
                    SPWebConfigModification mod = new SPWebConfigModification();
                    mod.Path = "configuration/system.diagnostics/switches";
                    // For EventLog, Name becomes add[@name='EventLog'][@value='0'] and Value
                    // becomes <add name='EventLog' value='0' />.
                    mod.Name = string.Format(modName, kv.Key, kv.Value); // NOTE Name is only applicable for SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode but is used for xPath for finding existing entries. 
                    mod.Value = string.Format(modValue, kv.Key, kv.Value);
                    mod.Owner = OWNERVALUE;
                    mod.Sequence = 0;
                    mod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
                    cfgModifications.Add(mod);

                    isModified = true;
                }
            }
        }

        private static void SaveConfigChanges(SPWebApplication oWap)
        {
            // Returning on an empty list avoids an Update and a farm-wide apply when isModified
            // was left true by an earlier call.
            if (cfgModifications.Count == 0) { return; }

            foreach (SPWebConfigModification mod in cfgModifications)
            {
                // Adding to WebConfigModifications only changes the in-memory web application
                // object. Update persists the collection, and only then does
                // ApplyWebConfigModifications write the registered entries into web.config.
                oWap.WebConfigModifications.Add(mod);
            }

            

            oWap.Update();


            // The apply goes through the farm's SPWebService, which processes the registered
            // modifications of the web applications under that service, not only this one.
            oWap.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
        }

        private static void RemoveConfigurationAcrossFarm()
        {
            try
            {
                // Visits every service in the local farm and, for each one that is an
                // SPWebService, each of its web applications.
                foreach (SPService service in SPFarm.Local.Services)
                {
                    SPWebService winCPWebService = service as SPWebService;
                    if (winCPWebService != null)
                    {
                        // Remove configurations for each application
                        foreach (SPWebApplication wap in winCPWebService.WebApplications)
                        {
                            // RemoveConfiguration catches its own errors, so one failing web
                            // application does not stop the rest. Only failures while enumerating
                            // services or web applications reach the catch below and end the walk.
                            RemoveConfiguration(wap);
                        }
                    }
                }
            }
            catch (Exception outerEx)
            {
                Logging.LogMessage
                                       (
                                           "BelvovanLog",
                                           "Verbose",
                                           "Error while removing configuration across farm.  Reason: " + outerEx.Message
                                       );
                return;
            }
        }
        private static void RemoveConfiguration(SPWebApplication oWap)
        {
            try
            {
                if (oWap != null)
                {
                    var config = oWap.WebConfigModifications;
                    int originalCount = config.Count;

                    // Walks backward so that removing an entry does not shift the indexes still to
                    // be visited. With entries 0 to 4, removing entry 3 leaves 0 to 2 in place for
                    // the next steps.
                    for (int i = config.Count - 1; i >= 0; i--)
                    {
                        SPWebConfigModification mod = config[i];
                        // Entries registered under any other owner are kept, including entries
                        // with the same paths and values.
                        if (mod.Owner == OWNERVALUE)
                        {
                            config.Remove(mod);
                        }
                    }

                    // Update and apply run only when something was removed, so a web application
                    // without entries from this owner is not touched.
                    if (originalCount > config.Count)
                    {
                        oWap.Update();
                        oWap.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
                    }

                }
            }
            catch (Exception ex)
            {
                string value = string.Format("Error while removing configuration changes for {0}.  Reason: {1}", oWap.Name, ex.Message);
                Logging.LogMessage
                                       (
                                           "BelvovanLog",
                                           "Verbose",
                                           value
                                       );
            }
        }

        /// <summary>
        /// Parsed web.config of the web application being processed. GetConfigAsXDocument fills it
        /// and CheckIfNodeExists queries it.
        /// </summary>
        private static XDocument configDocument = null;

        /// <summary>
        /// Returns false only when a loaded document was queried without error and no match was
        /// found. Every other outcome returns true, which callers treat as "already present, queue
        /// nothing".
        /// </summary>
        private static bool CheckIfNodeExists(string xpath, string key)
        {
            if (configDocument != null)
            {
                try
                {
                    XElement node = null;

                    // With no key, the XPath is used exactly as given. Callers passing null must
                    // not leave a {0} placeholder in it.
                    if (string.IsNullOrEmpty(key))
                    {
                        node = configDocument.XPathSelectElement(xpath);
                    }
                    else
                    {
                        // Each casing of the key is substituted in turn, so a stored value matches
                        // only if it equals the key exactly, in all lower case, or in all upper
                        // case. For trueString this tries "true", "true" and "TRUE", and a stored
                        // "True" matches none of them. A key containing an apostrophe breaks the
                        // XPath, and the catch below then treats the node as present.
                        foreach (string keyValue in new string[] { key, key.ToLower(), key.ToUpper() })
                        {
                            node = configDocument.XPathSelectElement(string.Format(xpath, keyValue));
                            if (node != null) { break; }
                        }
                    }
                    return node != null;

                }
                catch
                {
                    // Do nothing.  We should have done our backup before this runs.
                }
                // When in doubt...skip it
                return true;
            }

            // if configDocument is null, then this method returns true
            return true;
        }

        private static bool GetConfigAsXDocument(SPWebApplication oWap)
        {
            // Returns without reloading while a document is held, so the field must be cleared
            // before another web application's file can be read.
            if (configDocument != null)
            {
                return true;
            }

            try
            {
                // Reads web.config from the Default zone's IIS folder, the same folder
                // BackupWebConfig copies from.
                string strPath = oWap.GetIisSettingsWithFallback(SPUrlZone.Default).Path.FullName + @"\web.config";
                configDocument = XDocument.Load(strPath);
                return true;
            }
            catch (Exception ex)
            {
                Logging.LogMessage
                                        (
                                            "BelvovanLog",
                                            "Verbose",
                                            "There was an error trying to backup the Web.config : " + ex.Message
                                        );
                return false;
            }
        }

        /// <summary>
        /// Finds the web application that a feature's parent belongs to, based on the feature's
        /// scope. Farm-scoped and invalid-scope features give null.
        /// </summary>
        private static SPWebApplication GetWebApplication(SPFeatureReceiverProperties properties)
        {
            var wap = null as SPWebApplication;
            var scope = properties.Definition.Scope;

            switch (scope)
            {
                case SPFeatureScope.ScopeInvalid: break;
                case SPFeatureScope.Farm: break;
                case SPFeatureScope.WebApplication:
                    wap = properties.Feature.Parent as SPWebApplication;
                    break;
                case SPFeatureScope.Site:
                    // For site and web scopes, the web application is located from the parent's
                    // URL with SPWebApplication.Lookup.
                    wap = SPWebApplication.Lookup(new Uri((properties.Feature.Parent as SPSite).Url));
                    break;
                case SPFeatureScope.Web:
                    wap = SPWebApplication.Lookup(new Uri((properties.Feature.Parent as SPWeb).Url));
                    break;
            }

            return wap;
        }
    }
}
