using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Microsoft.SharePoint.Administration;

namespace Belvovan.Tests
{
    /// <summary>The SharePoint stand-in's sample farm, read afresh, and a web request to it.</summary>
    public static class SampleFarm
    {
        public const string Url = "http://127.0.0.1:8090/";

        public static SPFarm Load()
        {
            return SPFarm.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleFarm.xml"));
        }

        /// <summary>A file of the source tree (feature manifests ship beside their receivers).</summary>
        public static string SourceFile(string relativePath)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Belvovan.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(dir, relativePath);
        }

        /// <summary>Makes a request to url the current web request until disposed.</summary>
        public static IDisposable Request(string url)
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", url, ""), new HttpResponse(TextWriter.Null));
            return new EndRequest();
        }

        private sealed class EndRequest : IDisposable
        {
            public void Dispose()
            {
                HttpContext.Current = null;
            }
        }
    }

    /// <summary>A request to the web app at /_layouts/Belvovan/, served from 009_xcAdmin/src.</summary>
    internal class AppRequest : SimpleWorkerRequest
    {
        public const string VirtualDir = "/_layouts/Belvovan";
        public static readonly string Dir = SampleFarm.SourceFile("009_xcAdmin/src");

        public AppRequest(string page) : base(VirtualDir, Dir, page, "", TextWriter.Null)
        {
        }

        public override string MapPath(string path)
        {
            return path.StartsWith(VirtualDir + "/", StringComparison.OrdinalIgnoreCase) ? Path.Combine(Dir, path.Substring(VirtualDir.Length + 1)) : Dir;
        }
    }
}
