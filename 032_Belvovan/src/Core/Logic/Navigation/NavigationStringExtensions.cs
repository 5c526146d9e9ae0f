using System.Xml;

using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.SPAccessCore;

namespace Belvovan.Core.Logic.Navigation
{
    /// <summary>
    /// The string forms the navigation calls: a node's XML text as a node, and a claims login as
    /// the plain account name.
    /// </summary>
    public static class NavigationStringExtensions
    {
        public static XmlNode String2XmlNode(this string xmlString)
        {
            return CPCommonA.String2XmlNode(xmlString);
        }

        public static string GetNormalizedNameFromClaim(this string loginName)
        {
            return CoreSPCompatible.GetNormalizedNameFromClaim(loginName);
        }
    }
}
