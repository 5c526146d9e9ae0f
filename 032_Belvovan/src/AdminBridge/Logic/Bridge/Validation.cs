/*
 * Checks text boxes on admin forms before their values are used. An empty box always passes, and a
 * box whose text does not parse gets a message that quotes its label. ValidateNumericFields runs
 * the number check over parallel arrays of boxes and labels, and reports the first box that
 * failed.
 */
using System;
using Belvovan.Lib;
using System.Web.UI.WebControls;

namespace Belvovan.AdminBridge.Logic.Bridge
{
    public class Validation
    {
        public static bool ValidateDate(xcTextBox txtDate, string Label, out string sMessage)
        {
            bool returnVal = true;
            sMessage = "";

            if (txtDate.Text != "")
            {
                DateTime dt = DateTime.MinValue;
                // Parsing uses DateTime.TryParse with the current culture, so the accepted date
                // formats follow the server's culture settings.
                returnVal = System.DateTime.TryParse(txtDate.Text, out dt);
                if (!returnVal)
                sMessage = "\"" + Label + "\" " + Belvovan.CommonCore.xcAdminResources.NOTADATE;                   
            }
            return returnVal;
        }

        public static bool ValidateNumber(xcTextBox txtNumber, string Label, out string sMessage)
        {
            bool returnVal = true;

            sMessage = "";
            if (txtNumber.Text != "")
            {
                decimal parsedNumber = 0.0M;
                returnVal = decimal.TryParse(txtNumber.Text, out parsedNumber);
                if (!returnVal )
                sMessage = "\"" + Label + "\" " + Belvovan.CommonCore.xcAdminResources.NOTANUMBER;    
            }
            return returnVal;
        }

        public static bool ValidateNumericFields(xcTextBox[] txtNumbers,
                string[] lblNames, string[] sMessage, int iMessageStart, ref WebControl ctrl)
        {
            bool bStatus = true;
            for (int i = 0; i < txtNumbers.Length; i++)
            {
                // The right side runs for every box, so all messages are filled even after a
                // failure. Messages land at iMessageStart + i: three boxes with start 2 fill slots
                // 2, 3 and 4. lblNames and sMessage must be long enough for this.
                bStatus &= ValidateNumber(txtNumbers[i], lblNames[i],
                    out sMessage[i + iMessageStart]);

                // The first failing box is recorded only when the caller passed ctrl as null;
                // after that, ctrl stays as it is.
                if (!bStatus && ctrl == null)
                    ctrl = txtNumbers[i];
            }
            return bStatus;
        }

    }
}
