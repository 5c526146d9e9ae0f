using System;
using System.Collections.Generic;

namespace Belvovan.CommonCore.Export
{
    /// <summary>
    /// What a grid export puts around its rows: file name, header (logo, user), footer, title,
    /// parameters and a message, and whether there are rows at all. Kept in view state, so it is
    /// serializable.
    /// </summary>
    [Serializable]
    public class ExportTemplate
    {
        private ExportHeader header = new ExportHeader();
        private ExportFooter footer = new ExportFooter();
        private List<ExportParameter> parameters = new List<ExportParameter>();

        public ExportTemplate()
        {
            HasRecords = true;
        }

        public string FileName { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public bool HasRecords { get; set; }

        public ExportHeader Header
        {
            get { return header; }
            set { header = value; }
        }

        public ExportFooter Footer
        {
            get { return footer; }
            set { footer = value; }
        }

        public List<ExportParameter> Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }
    }
}
