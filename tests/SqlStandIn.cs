using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using Belvovan.Datalayer;
using CodePlex.SharePointInstaller;
using Xunit;
using Engine = SqlServer.Engine;
using TdsServer = SqlServer.TdsServer;

namespace Belvovan.Tests
{
    /// <summary>The SQL Server stand-in in this process on a free port, with a data folder of its own and the login
    /// sa / pw, and xcAdmin made on it by the installer's SQL step from the shipped creation script.</summary>
    public sealed class SqlStandIn : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
        public readonly TdsServer Server;
        /// <summary>The connection string of xcAdmin.</summary>
        public readonly string Admin;

        public SqlStandIn()
        {
            Directory.CreateDirectory(Folder);
            Server = new TdsServer(new Engine(Folder, new Dictionary<string, string> { { "sa", "pw" } }), new IPEndPoint(IPAddress.Loopback, CloudStandIn.FreePort()));
            Server.Start();
            var db = new xcDataManager();
            try
            {
                var connection = SqlExecute.ConnectToServer("127.0.0.1," + Server.Port, "sa", "pw", db);
                Assert.True(SqlExecute.RunSqlScript(SampleFarm.SourceFile("033_CodePlex/sql/script_xcadmin.sql"), connection, "", "") > 0, InstallConfiguration.SQLErrorMessage);
            }
            finally
            {
                db.CloseAll();
            }
            Admin = "Data Source=127.0.0.1," + Server.Port + ";Initial Catalog=xcAdmin;User ID=sa;Password=pw";
        }

        /// <summary>The rows query gives on xcAdmin, with parameters as SQL parameters.</summary>
        public DataTable Rows(string query, Dictionary<string, object> parameters = null)
        {
            var db = new xcDataManager();
            try
            {
                db.OpenConnection("test", Admin);
                return db.GetDataTable("rows", "test", query, parameters ?? new Dictionary<string, object>(), true);
            }
            finally
            {
                db.CloseAll();
            }
        }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(Folder, true);
        }
    }
}
