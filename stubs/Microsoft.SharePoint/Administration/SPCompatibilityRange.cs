// Stand-in for Microsoft.SharePoint.Administration.SPCompatibilityRange: the lowest and highest
// experience version (14, 15) site collections of a web application may have.
namespace Microsoft.SharePoint.Administration
{
    public class SPCompatibilityRange
    {
        internal SPCompatibilityRange(int min, int max)
        {
            MinCompatibilityLevel = min;
            MaxCompatibilityLevel = max;
        }

        public int MinCompatibilityLevel { get; private set; }
        public int MaxCompatibilityLevel { get; private set; }
    }
}
