/*
 * Deletes one SharePoint alert, identified by site, web and alert GUID strings carried in the
 * traversal's action data, and records the outcome in the task detail log. The list and item
 * overrides both go to the same helper, which reads the alert from trv and passes it with the task
 * ID and data manager to the static routine. That routine opens the site and web, deletes the
 * alert, logs the result and returns any error text.
 */
using Microsoft.SharePoint;
using System;

using System.Collections.Generic;

using Microsoft.SharePoint.Administration;

using galsaRio.Logic;

using Belvovan.Core.Logic.Operations.Actions;

using Belvovan.Lib;

using Belvovan.SPObjects;

using Belvovan.SPAccessCore;

using Belvovan.Core.Logic.CommonProcessing;


using Belvovan.Core.Logic.Scheduling;



using PT = galsaRio.Logic.Traverse;



namespace Belvovan.Core.Logic.Operations

{

    public class DeleteSPAlertOperation : OperationBase



    {

        public DeleteSPAlertOperation(): base()

        {

            this.ProcessLists = true;

            

        }



        public override void ProcessListItemAction(SPListItem item, SPUser spuser, PT trv, List<object> Additions)

        {

            delSPAlertOp(item);

        }



        public override void ProcessListAction(SPList list)

        {

            delSPAlertOp(list);

        }



        /// <summary>
        /// The argument is not read: the alert comes from trv.ActionData, whichever list or item
        /// triggered the call.
        /// </summary>
        private void delSPAlertOp(object Alerter)

        {



            delSPAlertOp(trv.ActionData as xcSharePointAlert, trv.taskID, trv.DBManager);

        }



        /// <summary>
        /// Returns an empty string on success, otherwise the error text, which has also been
        /// written to the task detail log.
        /// </summary>
        static public string delSPAlertOp(xcSharePointAlert alrt, string sTaskId, WebDataManager dbTask)

        {



            

            string resultStr = "";

            // The three GUIDs are parsed before the try, so a malformed id string throws to the
            // caller and is not logged here.
            Guid webSN = new Guid(alrt.sSiteGuid);



            Guid webGuid = new Guid(alrt.sWebGuid);

            Guid alertGuid = new Guid(alrt.sAlertId);



            string trDetails = "";



            try

            {

                using (SPSite dsite = new SPSite(webSN))

                {

                    using (SPWeb webSite = dsite.OpenWeb(webGuid))

                    {

                        // Lets the delete run without a form digest on the request, which
                        // SharePoint otherwise requires before changing the web.
                        webSite.AllowUnsafeUpdates = true;

                        try

                        {

                            webSite.Alerts.Delete(alertGuid);

                                trDetails = " Alert Deleted " + alrt.sAlertTitle;

                            TaskWriter.WriteTaskDetail(sTaskId, dbTask, webSite, trDetails, false);

                        }

                        catch (Exception ex)

                        {

                            // Failures inside the opened web are logged to the task detail against
                            // the web as well as returned; failures opening the site or web are
                            // logged without it below.
                            resultStr = ex.Message + "Error deleting Alert with ID: " + alrt.sAlertId;

                            TaskWriter.WriteTaskDetail(sTaskId, dbTask, webSite, resultStr, true);



                        }



                    }

                }

            }

            catch (Exception ex)

            {

                // Reached when opening or disposing the site or web fails; resultStr is then
                // usually still empty, giving three spaces followed by the exception message.
                resultStr = resultStr + "   " + ex.Message;

                TaskWriter.WriteTaskDetail(sTaskId, dbTask, resultStr, true);

            }









            return resultStr;



        }



    }

}
