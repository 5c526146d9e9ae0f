// Stand-in for Telerik.Reporting.Drawing.ExternalStyleSheet (Telerik Reporting): a style sheet file a report applies.

namespace Telerik.Reporting.Drawing
{
    public class ExternalStyleSheet
    {
        public ExternalStyleSheet()
        {
        }

        public ExternalStyleSheet(string relativePath)
        {
            RelativePath = relativePath;
        }

        public string RelativePath { get; set; }
    }
}
