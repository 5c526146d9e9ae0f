/*
 * Reads an exported audit-log workbook into a jagged string array, and pulls three hidden form
 * values out of a report page's HTML. The two static methods are independent of each other and
 * share no state.
 */
using System;
using System.Diagnostics;
using System.IO;
using HtmlAgilityPack;
using OfficeOpenXml;
using Microsoft.SharePoint.Client;
using Belvovan.CPCommon;

namespace ControlPoint.ThirdPartyWrapper
{
    public class AuditLogOnline
    {
        /// <summary>
        /// Returns null when there is no workbook, when it has fewer than two worksheets, when the
        /// sheet has three or fewer rows, or when reading throws. In the throwing case the error is
        /// only traced.
        /// </summary>
        public static string[][] GetDataFromExcelFile(string localFilePath, string selectionUrl, TraceSwitch traverseTimingSwitch)
        {
            ExcelRange excelTable = null;
            int rowCount = 0;

            using (ExcelPackage package = new ExcelPackage(new FileInfo(localFilePath)))
            {
                ExcelWorkbook workBook = package.Workbook;
                if (workBook != null)
                {
                    try
                    {
                        if (workBook.Worksheets.Count > 1)
                        {
                            // Index 2 is reached only after the Count > 1 check. An empty sheet
                            // with no Dimension throws here, which lands in the catch and gives
                            // null.
                            ExcelWorksheet worksheet = workBook.Worksheets[2];
                            if (worksheet.Dimension.End.Row > 3)
                            {
                                excelTable = worksheet.Cells;
                                rowCount = worksheet.Dimension.End.Row;
                                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("{0} rows found in the audit log for {1} at {2}", rowCount - 3, selectionUrl, DateTime.Now.ToLongDateString()), traverseTimingSwitch);

                                // Rows 1-3 are skipped as headers. For example, End.Row 10 gives 7
                                // entries, where auditRows[0..6] hold sheet rows 4..10.
                                string[][] auditRows = new string[rowCount - 3][];

                                for (int row = 4; row <= rowCount; row++)
                                {
                                    auditRows[row - 4] = new string[13]; // 13 columns with 1base i.e column 0 dont have info.
                                    // Sheet columns 1-12 are copied as display text into indices
                                    // 1-12.
                                    for (int col = 1; col <= 12; col++)
                                    {
                                        auditRows[row - 4][col] = excelTable[row, col].Text;
                                    }
                                }
                                return auditRows;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Error Reading Audit Excel file for " + selectionUrl + " at " + DateTime.Now.ToLongDateString() + " - " + ex.Message, traverseTimingSwitch);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each XPath takes the first input element with the given name. The page must contain all
        /// three inputs, each with a value attribute, or a null dereference throws before every
        /// output is set.
        /// </summary>
        public static void GetReportPageAttributes(string data, out string requestDigestValue, out string viewStateValue, out string eventValidationValue)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(data);

            HtmlNode req = doc.DocumentNode.SelectSingleNode("//input[@name='__REQUESTDIGEST']");
            HtmlNode viewState = doc.DocumentNode.SelectSingleNode("//input[@name='__VIEWSTATE']");
            HtmlNode eventValidation = doc.DocumentNode.SelectSingleNode("//input[@name='__EVENTVALIDATION']");

            requestDigestValue = req.Attributes["value"].Value;
            viewStateValue = viewState.Attributes["value"].Value;
            eventValidationValue = eventValidation.Attributes["value"].Value;
        }


    }
}
