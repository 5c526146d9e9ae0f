/*
 * Holds a pair of text and value strings as auto-properties that default to null.
 */
using System.Web;
using Microsoft.SharePoint;
namespace galsaRio.Logic
{
    public class SPTemplateTypes
    {
        public string sText { get; set; }
        public string sValue { get; set; }
        public SPTemplateTypes() { }
    }
}
