using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Microsoft.SharePoint.Administration;

namespace System.Runtime.CompilerServices
{
    /// <summary>Not in .NET Framework 4.8: the compiler needs only its name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Belvovan.Tests
{
    internal static class TestRegistry
    {
        /// <summary>Before anything reads it, the tests' HKLM (Mono keeps it where MONO_REGISTRY_PATH says at its first use) is a
        /// folder of their own, which the programs they start inherit: the SharePoint stand-in writes the configuration database's
        /// dsn there whenever a farm loads with a SQL Server stand-in answering. It stays: Mono writes it out as the process ends.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Use()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>Takes away the dsn an earlier test's farm left, whose SQL Server stand-in is gone: no farm on this machine.</summary>
        internal static void NoFarm()
        {
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Shared Tools", false);
        }
    }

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
