using System;
using System.Globalization;

namespace Belvovan.CommonCore.Validation
{
    public static class Validations
    {
        /// <summary>
        /// True when the text is a date in the given culture; otherwise the message names the field, as
        /// Bridge.Validation.ValidateDate words it.
        /// </summary>
        public static bool ValidateDateWithCulture(string date, string label, CultureInfo culture, out string sMessage)
        {
            sMessage = "";
            DateTime dt;
            bool returnVal = DateTime.TryParse(date, culture ?? CultureInfo.CurrentCulture, DateTimeStyles.None, out dt);
            if (!returnVal)
                sMessage = "\"" + label + "\" " + Belvovan.CommonCore.xcAdminResources.NOTADATE;
            return returnVal;
        }
    }
}
