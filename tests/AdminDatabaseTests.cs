using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using SqlServer;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>
    /// The admin database made by ControlPointInstall.exe's SQL step with the scripts it ships, on the SQL Server
    /// stand-in (in this process, on a free port, with a data folder of its own); run in a temp folder holding the
    /// installer's config and the scripts, as beside the exe.
    /// </summary>
    public class AdminDatabaseTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "AdminDatabaseTests" + Guid.NewGuid().ToString("N"));
        private readonly string oldDir = Directory.GetCurrentDirectory();
        private readonly TdsServer server;

        public AdminDatabaseTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "data"));
            foreach (string file in new[] { "ControlPointInstall.exe.config", "sql/script_xcadmin.sql", "sql/script_xcadminrights.sql" })
                File.Copy(SampleFarm.SourceFile("033_CodePlex/" + file), Path.Combine(dir, Path.GetFileName(file)));
            Directory.SetCurrentDirectory(dir);
            SampleFarm.Load();
            server = new TdsServer(new Engine(Path.Combine(dir, "data"), new Dictionary<string, string> { { "sa", "pw" } }),
                new IPEndPoint(IPAddress.Loopback, CloudStandIn.FreePort()));
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void InstallerCreatesGrantsAndDropsTheAdminDatabase()
        {
            Assert.True(RunSql("script_xcadmin.sql") > 0);
            Assert.Equal(1, RunSql("query"));
            Assert.Equal(3, RunSql("script_xcadminrights.sql"));
            Assert.Equal(0, RunSql("delete"));
            Assert.Equal(0, RunSql("query"));
        }

        /// <summary>The installer's runsqlscript step against the stand-in; its exit code.</summary>
        private int RunSql(string script)
        {
            return ProgramRun.Main("ControlPointInstall", "CodePlex.SharePointInstaller.Program",
                "runsqlscript", script, "127.0.0.1," + server.Port, "nothosted", "true", "sa", "pw").ExitCode;
        }
    }
}
