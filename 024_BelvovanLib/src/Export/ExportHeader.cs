using System;

namespace Belvovan.CommonCore.Export
{
    /// <summary>
    /// The header of an export: the logo (image and text) and the user who ran it.
    /// </summary>
    [Serializable]
    public class ExportHeader
    {
        public string LogoUrl { get; set; }
        public string LogoText { get; set; }
        public string UserName { get; set; }
    }
}
