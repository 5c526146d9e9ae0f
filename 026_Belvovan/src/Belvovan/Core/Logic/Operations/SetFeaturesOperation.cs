/*
 * Turns SharePoint features on or off for one site collection or web, driven by a feature list
 * carried in the traversal's action data. The web and site collection callbacks each act only when
 * the traversal's operation code matches their scope, and both hand off to the static
 * manageFeatures. manageFeatures relaxes the web application's form digest check around the
 * changes and restores the earlier setting afterwards, and it logs one task detail per feature.
 * Scheduled jobs take a separate path: the job's XML parameters are turned back into feature data
 * and passed to ActionManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.SharePoint;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.Operations.Actions;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// This class is used to activate and deactivate the Web or Site Collection Level Features
    /// </summary>
    public class SetFeaturesOperation : OperationBase
    {
        public SetFeaturesOperation()
        {
            // On SPV15 the operation asks for unsafe updates to be allowed before its callbacks
            // run.
            if (SPAccessCore.SPVersion.Version == SPAccessCore.SPVersion.SPV15)
            {
                ReqAllowUnsafeUpdates = true;
            }
        }

        /// <summary>
        /// This method will be called for each and every web on case of Operations related to Webs.
        /// </summary>
        public override void ProcessWebAction(SPWeb web, ref bool continueToNext)
        {
            if (trv.sGOperationCode == "WebFeatures")
                manageFeatures(web, trv);
        }

        /// <summary>
        /// This method will be called for each and every SiteCollection for Operations related to SiteCollection. 
        /// </summary>
        /// <param name="spSiteColl">Represents the SPSite object</param>
        public override bool ProcessSiteCollectionAction(SPSite spSiteColl, bool blnIncludeChanged)
        {
            if (proceedWithProcessing(spSiteColl) && trv.sGOperationCode == "SiteFeatures")
                manageFeatures(spSiteColl, trv);

            // The return value depends only on the operation code, so it is true for
            // "SiteFeatures" even when proceedWithProcessing declined this site collection.
            return trv.sGOperationCode == "SiteFeatures";
        }


        /// <summary>
        /// This method activates/deactivates the given set of features.
        /// </summary>
        public static void manageFeatures(object o, galsaRio.Logic.Traverse trv)
        {
            try
            {
                galsaRio.Logic.xcFeatureData FeatureData = trv.ActionData as galsaRio.Logic.xcFeatureData;
                SPSite site = null;
                SPWeb SiteWeb = null;
                bool isValidationDisabled = false; // used to reset isValidationDisabled value after processing.
                SPFeatureCollection features = null;//this can be site or web features
                // "CollectionFeatures" picks the site collection's feature set; any other task
                // name treats the target as a web.
                if (FeatureData.TaskName == "CollectionFeatures")
                {
                    site = o as SPSite;
                    if (site != null)
                        features = site.Features;
                }
                else
                {
                    SiteWeb = o as SPWeb;
                    site = SiteWeb.Site;
                    if (SiteWeb != null)
                        features = SiteWeb.Features;
                }
                //"Disable Webapplication Digest" should be activated to perform the activation/deactivation:.

                if (site != null && !SPAccessCore.SPAccessC.isHosted)
                    isValidationDisabled = Belvovan.Core.Logic.Details.Details1.DisableWebAppDigest(site);
                // The saved digest setting is restored in finally, so a failure partway through
                // the loop still puts it back.
                try
                {
                    if (FeatureData != null && FeatureData.Features.Count > 0)
                    {
                        for (int i = 0; i < FeatureData.Features.Count; i++)
                        {
                            string feature = FeatureData.Features[i];
                            SPFeature spFeature = null;
                            // A malformed id throws here, outside the per-feature handler, so the
                            // outer catch logs it and the remaining features are skipped.
                            Guid featureGuid = new Guid(feature);
                            bool isAlreadyActivate = false;
                            try
                            {
                                // A failed lookup is swallowed and leaves spFeature null, so the
                                // feature counts as not yet active.
                                spFeature = features[featureGuid];
                            }
                            catch { }
                            try
                            {
                                isAlreadyActivate = spFeature != null ? true : false;
                                // The collection is changed only when it differs from the
                                // requested state: deactivate removes an active feature, activate
                                // adds an inactive one, and force is passed through either way.
                                if (FeatureData.blnDeactivate && isAlreadyActivate)
                                    features.Remove(featureGuid, FeatureData.force);
                                else if (!FeatureData.blnDeactivate && !isAlreadyActivate)
                                    features.Add(featureGuid, FeatureData.force);
                                string msg = null;

                                // Equal flags mean a change was made. For example, deactivate=true
                                // with an active feature gives "deactivated", while
                                // deactivate=false with an active feature gives "is already
                                // activated". FeatureNames is indexed in step with Features.
                                if (FeatureData.blnDeactivate == isAlreadyActivate)
                                {
                                    msg = "Feature " + FeatureData.FeatureNames[i] + (FeatureData.blnDeactivate ? " deactivated" : " activated");
                                }
                                else
                                    msg = "Feature " + FeatureData.FeatureNames[i] + " is already " + (isAlreadyActivate ? "activated" : "deactivated");
                                //Log the message
                                TaskWriter.WriteTaskDetail(trv.taskID, trv, o, msg);
                            }
                            catch (Exception ex)
                            {
                                // A failure is logged with its full exception text to the trace
                                // (event 450) and with only its message to the task, marked as an
                                // error, and the loop then moves on to the next feature.
                                string msg = "Feature " + FeatureData.FeatureNames[i] + " could not be processed: ";
                                LoggingUtil.WriteTrace(TraceLevel.Error, msg + ex.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch, 450);
                                TaskWriter.WriteTaskDetail(trv.taskID, trv, o, msg + ex.Message, true);
                            }

                        }
                    }
                }
                finally
                {
                    if (site != null && !SPAccessCore.SPAccessC.isHosted)//reset isValidationDisabled value.  
                        Belvovan.Core.Logic.Details.Details1.RestoreWAPDigest(site, isValidationDisabled);
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch, 451);
                TaskWriter.WriteTaskDetail(trv.taskID, trv, o, ex.Message, true);
            }
        }

        /// <summary>
        /// This method will be called for processing scheduled jobs
        /// </summary>
        public override void ProcessJob(string TaskID, galsaRio.Logic.xcJobDataContract job, List<galsaRio.Logic.PTTreeNode> selection, galsaRio.Logic.PTTreeNode common)
        {
            ActionManager am = new ActionManager();
            // The job's parameter XML is deserialized back into feature data and updated from the
            // selected nodes before ActionManager applies it to the common node's guid and type.
            galsaRio.Logic.xcFeatureData actionData = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<galsaRio.Logic.xcFeatureData>(job.sParmXml);
            Scheduling.SchedulingCommon.UpdateActionData(job, selection, actionData);
            am.ManageFeatures(TaskID, job.sUser, actionData, common.guid.ToString(), common.type, job.IsFromScheduler);
            // Warnings gathered on the action data become the job's status.
            job.sStatus = actionData.sWarnings;
        }
    }
}
