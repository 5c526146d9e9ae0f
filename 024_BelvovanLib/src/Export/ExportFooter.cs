using System;

namespace Belvovan.CommonCore.Export
{
    /// <summary>
    /// The footer of an export.
    /// </summary>
    [Serializable]
    public class ExportFooter
    {
        public string TextLeft { get; set; }
    }
}
