/*
 * Builds a report of alerts on a SharePoint web, one data row per alert, and can narrow the report
 * to alerts on a single list. Web-level and list-level report calls both go through GetWebAlerts;
 * each alert's fields are copied into the shared work row, which is then added to its table and
 * replaced by a fresh row from trv. Auxiliary parameters supply login names and a user profile
 * property name and value; ApplyProfilePropertiesFilter reads that property name and value. After
 * the rows are collected, PostProcessReportData normalises the login names in the UserForAlert
 * column.
 */
#region

using System;
using System.Data;
using System.Diagnostics;
using galsaRio.Logic;

using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;

using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

#endregion

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Report operation for alerts that reads both webs and lists and reports at site level.
    /// </summary>
    internal class GetSPAlertsOperation : OperationBase
    {
        #region Constructors and Destructors

        public GetSPAlertsOperation()
        {
            // These flags tell the base traversal to visit selected content and lists and to
            // report at site level, so both ProcessWebReports and ProcessListReport get called.
            ProcessSelectedContent = true;
            ProcessLists = true;
            SiteLevelReport = true;
            if (SPAccessC.isClientOM)
            {
                //problem passing SPList objects across threads so we need to do a renew row on parent Web when processing alerts
                //at the list level. It's a hack but whatever
                RenewRowInAddChildSites = true;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Web-level entry point that reports every alert on the web; include and blnContinue
        /// aren't read here.
        /// </summary>
        public override void ProcessWebReports(ref DataRow workRow, SPWeb spweb, bool include, ref bool blnContinue)
        {
            GetWebAlerts(spweb, ref workRow, null);
        }

        /// <summary>
        /// List-level entry point that passes the list's parent web together with the list, so
        /// GetWebAlerts keeps only alerts whose ListID matches this list.
        /// </summary>
        public override void ProcessListReport(SPList list, ref DataRow workRow)
        {
            GetWebAlerts(list.ParentWeb, ref workRow, list);
        }

        /// <summary>
        /// Walks spweb.Alerts and fills one row per kept alert. workRow is passed by ref because
        /// each completed row is added to its table and replaced, so the caller receives the new
        /// empty row. When list is null every alert is kept; otherwise alerts on other lists are
        /// skipped.
        /// </summary>
        public void GetWebAlerts(SPWeb spweb, ref DataRow workRow, SPList list)
        {

            // Holds the alert's "filterindex" property as a string; it drives the
            // FilterDescription mapping further down.
            string filterindex = "0";

            bool entryAdded = false;

            LoggingUtil.WriteTrace(TraceLevel.Info, "Beginning fetch of alerts", Traverse.TraverseTimingSwitch);


            foreach (SPAlert a in spweb.Alerts)
            {
                 
                // entryAdded is reset for each alert; when true it means skip this alert, not that
                // a row was added.
                entryAdded = false;
                workRow["Selected"] = false;
                

                // An alert on a different list than the one requested is flagged to be skipped.
                if (list != null && list.ID != a.ListID)
                {
                    entryAdded = true;
                }

                // Immediate alerts have no scheduled time, so AlertTime is only written for the
                // other frequencies.
                if (a.AlertFrequency.ToString() != "Immediate") 
                {
                    workRow["AlertTime"] = a.AlertTime;
                }
                
                // DisplayDate shows the schedule in words: a Daily alert at 09:30 gives
                // "09:30:00", and a Weekly alert on Monday at 09:30 gives "Monday 09:30:00".
                if (a.AlertFrequency.ToString() == "Daily")
                {
                    workRow["DisplayDate"] = a.AlertTime.TimeOfDay.ToString();
                }
                else if (a.AlertFrequency.ToString() == "Weekly")
                {
                    workRow["DisplayDate"] = a.AlertTime.DayOfWeek.ToString() + " " + a.AlertTime.TimeOfDay.ToString();
                }


                // Any exception while reading one alert is logged and the loop moves on. A row
                // whose fill fails before the Add call is not added.
                try
                {
                    if (!entryAdded)
                    {
                        workRow["AlertType"] = a.AlertType.ToString();
                        workRow["TitleOfAlert"] = a.Title;

                        if (a.AlertTemplate != null)
                        {
                            workRow["AlertTemplate"] = a.AlertTemplate.ToString();
                        }

                        workRow["AlertTemplateName"] = a.AlertTemplateName;
                        workRow["EventType"] = a.EventType.ToString();
                        if (a.User != null)
                        {
                            workRow["UserForAlert"] = a.User.LoginName;    
                        }
                        else
                        {
                            workRow["UserForAlert"] = xcAdminResources.None;
                        }
                        
                        workRow["ListURL"] = a.ListUrl;
                        workRow["ListTitle"] = a.List.Title;
                        workRow["AlertStatus"] = a.Status.ToString();
                        workRow["AlertFrequency"] = a.AlertFrequency.ToString();
                        workRow["AlwaysNotify"] = a.AlwaysNotify;
                        workRow["DynamicRecipient"] = a.DynamicRecipient;
                        workRow["Filter"] = a.Filter;

                        if (a.Item != null)
                        {
                            workRow["Item"] = a.Item.Name;
                            workRow["ItemID"] = a.ItemID;
                        }

                        workRow["ListID"] = a.ListID.ToString();
                        // A UserId of 99999 or more is stored as 0 rather than the actual value.
                        if (a.UserId < 99999)
                        {
                            workRow["UserID"] = a.UserId;
                        }
                        else
                        {
                            workRow["UserID"] = 0;
                        }

                        workRow["AlertID"] = a.ID.ToString();


                        workRow["EventTypeBitMask"] = a.EventTypeBitmask;


                        // The value is written to the row and also kept in the local filterindex
                        // for the description mapping below.
                        if (a.Properties.ContainsKey("filterindex"))
                        {
                           
                            workRow["filterindex"] = a.Properties["filterindex"].ToString();
                            filterindex = a.Properties["filterindex"].ToString();

                        }

                        if(a.Properties.ContainsKey("eventtypeindex"))
                        {
                            workRow["eventtypeindex"] = a.Properties["eventtypeindex"].ToString();
                        }

                        if (a.Properties.ContainsKey("dispfromurl"))
                        {
                            workRow["dispfromurlprop"] = a.Properties["dispfromurl"].ToString();
                        }

                        if (a.Properties.ContainsKey("siteurl"))
                        {
                            workRow["siteurlprop"] = a.Properties["siteurl"].ToString();
                        }


                        if (a.Properties.ContainsKey("viewid"))
                        {
                            workRow["viewid"] = a.Properties["viewid"].ToString();
                        }

                        if (a.Properties.ContainsKey("mobileurl"))
                        {
                            workRow["mobileurlprop"] = a.Properties["mobileurl"].ToString();
                        }


                        // Later assignments overwrite earlier ones, so the last matching rule sets
                        // FilterDescription. Values 1 to 3 depend on whether the template is
                        // Tasks, value 4 depends on the template, and values 5 to 8 map the same
                        // way for every template.
                        if (a.Properties.ContainsKey("filterindex"))
                        {

                            // For a Tasks template, values 1 to 4 each get their own text, and "0"
                            // sets no description.
                            if (a.AlertTemplateName == "SPAlertTemplateType.Tasks")
                            {

                                if (filterindex == "1")
                                {
                                    workRow["FilterDescription"] = xcAdminResources.Alerts_anything;
                                }

                                if (filterindex == "2")
                                {
                                    workRow["FilterDescription"] = xcAdminResources.Alerts_6;
                                }

                                if (filterindex == "3")
                                {
                                    workRow["FilterDescription"] = xcAdminResources.Alerts_7;
                                }


                                if (filterindex == "4")
                                {
                                    workRow["FilterDescription"] = xcAdminResources.Alerts_8;
                                }

                            }
                            else
                            {

                                

                                // Outside Tasks, "0" or an empty value gets the default
                                // description. For "4" this branch sets nothing, so for example an
                                // Events alert with "4" gets Alerts_4 only from the check below.
                                if (filterindex == "0" || string.IsNullOrEmpty(filterindex))
                                {
                                    workRow["FilterDescription"] = xcAdminResources.Alerts_0;
                                }

                                if (filterindex == "1")
                                {
                                    workRow["FilterDescription"] = xcAdminResources.Alerts_anything;
                                }

                                if (filterindex == "2")
                                {
                                    workRow["FilterDescription"] = xcAdminResources.Alerts_1;
                                }

                                if (filterindex == "3")
                                {
                                    workRow["FilterDescription"] = xcAdminResources.Alerts_2;
                                }

                            }
                            
                            

                            if (a.AlertTemplateName == "SPAlertTemplateType.Events" && filterindex == "4")
                            {
                                 workRow["FilterDescription"] = xcAdminResources.Alerts_4;
                            }

                            if (a.AlertTemplateName == "SPAlertTemplateType.Announcements" && filterindex == "4")
                            {
                                workRow["FilterDescription"] = xcAdminResources.Alerts_3;
                            }

                            // Values 5 to 7 reuse the texts for values 1 to 3 in the non-Tasks
                            // branch, and 8 has its own view text.
                            if (filterindex == "5")
                            {
                                workRow["FilterDescription"] = xcAdminResources.Alerts_anything;
                            }

                            if (filterindex == "6")
                            {
                                workRow["FilterDescription"] = xcAdminResources.Alerts_1;
                            }

                            if (filterindex == "7")
                            {
                                workRow["FilterDescription"] = xcAdminResources.Alerts_2;
                            }

                            if (filterindex == "8")
                            {
                                workRow["FilterDescription"] = xcAdminResources.Alerts_view;
                            }




                        }

                        
                                                

                        workRow["Selected"] = 0;
                        
                        // The filled row is committed to its table, and RenewRowSimple supplies
                        // the row that the next alert will fill. The reference update passes this
                        // new row back to the caller.
                        workRow.Table.Rows.Add(workRow);
                        workRow = trv.RenewRowSimple(workRow, SPLevel.Alerts);

                    }

                }
                catch(Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Info, "Exception Traverse GetWebAlerts Alert title: " + a.Title + " " + ex.ToString(), Traverse.TraverseTimingSwitch);

                }

 
            }

            // The count is the table's total number of rows, so it includes any rows that were
            // already in the table before this call.
            LoggingUtil.WriteTrace(TraceLevel.Info, "end of sp alerts loop, " + workRow.Table.Rows.Count + " alerts found", Traverse.TraverseTimingSwitch);
        }

        /// <summary>
        /// Delegates the profile-property filter for the web application, passing the property name
        /// and value that ProcessAuxilliary stored.
        /// </summary>
        public override bool ApplyProfilePropertiesFilter(SPWebApplication wap)
        {
            return PermissionsCommon.ApplyProfilePropertiesFilter(wap, OpName, userProfilePropertyName,
                userProfilePropertyValue, trv, InitUsersGroups);
        }

        /// <summary>
        /// Index 0 holds login names separated by semicolons, index 1 the profile property name and
        /// index 2 its value. The names are lowercased before splitting, so "DOM\\A;dom\\b" yields
        /// "dom\\a" and "dom\\b". When index 0 is empty the method returns null and user groups are
        /// not loaded.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            //need to support two or three auxilliary parameters
            if (sAuxilliary.Length > 1)
            {
                userProfilePropertyName = galsaRio.Logic.CoreCommon.xc2string(sAuxilliary[1]);
            }
            if (sAuxilliary.Length > 2)
            {
                userProfilePropertyValue = galsaRio.Logic.CoreCommon.xc2string(sAuxilliary[2]);
            }

            if (!string.IsNullOrEmpty(sAuxilliary[0]))
            {
                var listLoginNames = new List<string>();
                listLoginNames.AddRange(sAuxilliary[0].ToLower().Split(';'));
                // AD group membership is loaded for the listed users only when InitUsersGroups is
                // set.
                if (InitUsersGroups)
                {
                    trv.LoadUserADGroups(listLoginNames);
                }
                return listLoginNames;
            }
            return null;
        }

        /// <summary>
        /// After all rows are collected, the login names in the UserForAlert column are passed to
        /// UserNameCleaner, with its flag argument set to false.
        /// </summary>
        public override void PostProcessReportData(ref DataTable dt)
        {
            UserNameCleaner.CleanLoginNames(ref dt, new List<string>
            {
                "UserForAlert"
            }, false);
        }

        #endregion
    }
}
