using System.Web.UI.WebControls;

namespace xcAdmin.Logic
{
    /// <summary>
    /// Checks that a site's relative URL holds no character SharePoint refuses in a URL name, and that no
    /// part of it is empty or starts or ends with a period. An empty value is left to a required field check.
    /// </summary>
    public class UrlNameValidator : BaseValidator
    {
        private static readonly char[] InvalidChars = { '~', '"', '#', '%', '&', '*', ':', '<', '>', '?', '\\', '{', '|', '}', '\t' };

        protected override bool EvaluateIsValid()
        {
            string value = GetControlValidationValue(ControlToValidate);
            if (string.IsNullOrEmpty(value))
                return true;
            if (value.IndexOfAny(InvalidChars) >= 0)
                return false;
            foreach (string part in value.Trim('/').Split('/'))
            {
                if (part.Length == 0 || part.StartsWith(".") || part.EndsWith(".") || part.Contains(".."))
                    return false;
            }
            return true;
        }
    }
}
