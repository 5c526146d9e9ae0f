/*
 * Keeps a settable static major version, starting at 15, and named constants 12, 14 and 15 that
 * callers can compare it with.
 */
using System;
using System.Web;
using System.Xml.XPath;
using System.ServiceModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;

namespace Belvovan.SPAccessCore
{
    public class SPVersion
    {
        public static int Version = 15;

        /// <summary>Major versions: SharePoint 2007, 2010, 2013.</summary>
        public const int SPV12 = 12;
        public const int SPV14 = 14;
        public const int SPV15 = 15;
    }
}
