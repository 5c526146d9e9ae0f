/*
 * Starts a TdsServer over an Engine that keeps its data in a temp folder on a free loopback port,
 * and drives it through xcDataManager. That class names each connection by a string key passed to
 * every call. The tests cover parameter types, a rolled-back transaction, DataTable updates, the
 * duplicate-key error and named statement lookup. They also check a write on one connection while
 * another connection holds a read inside its transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using Belvovan.Datalayer;
using SqlServer;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>The SQL Server stand-in on a free port with its own data folder, used through the product's data layer.</summary>
    public class SqlServerTests
    {
        [Fact]
        public void DataLayerStoresReadsBackRollsBackAndReportsDuplicateKeys()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sqlserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The dictionary maps each login the engine accepts to its password.
            var server = new TdsServer(new Engine(folder, new Dictionary<string, string> { { "sa", "pw" } }),
                new IPEndPoint(IPAddress.Loopback, CloudStandIn.FreePort()));
            // The finally block stops the server and deletes its folder even when an assertion
            // fails.
            server.Start();
            var db = new xcDataManager();
            try
            {
                db.OpenConnection("admin", "Data Source=127.0.0.1," + server.Port + ";User ID=sa;Password=pw");
                db.ExecuteSQL("admin", "CREATE TABLE xcTest (ID uniqueidentifier PRIMARY KEY, Created datetime, Active bit, Note nvarchar(50), Body ntext)");
                string insert = "INSERT INTO xcTest (ID, Created, Active, Note, Body) VALUES (@ID, @Created, @Active, @Note, @Body)";
                Guid id = Guid.NewGuid();
                var created = new DateTime(2024, 5, 6, 7, 8, 9);
                // Each row carries a null note, which must read back as DBNull, and a
                // 10000-character body, which must read back in full from the ntext column.
                Func<Guid, Dictionary<string, object>> row = g => new Dictionary<string, object>
                    { { "@ID", g }, { "@Created", created }, { "@Active", true }, { "@Note", null }, { "@Body", new string('x', 10000) } };
                Assert.Equal(1, db.ExecuteSQLWParams("admin", insert, row(id)));

                // The second insert is rolled back, so the reader below must see exactly one row.
                db.BeginTransaction("admin");
                db.ExecuteSQLWParams("admin", insert, row(Guid.NewGuid()));
                db.RollbackTransaction("admin");

                using (var r = db.GetDatareader("admin", "SELECT ID, Created, Active, Note, Body FROM xcTest"))
                {
                    Assert.True(r.Read());
                    Assert.Equal(id, r.GetGuid(0));
                    Assert.Equal(created, r.GetDateTime(1));
                    Assert.True(r.GetBoolean(2));
                    Assert.True(r.IsDBNull(3));
                    Assert.Equal(new string('x', 10000), r.GetString(4));
                    Assert.False(r.Read());
                }
                // a parameterised table's changes saved through its command builder, then read on the same connection
                var table = db.GetDataTable("xcTest", "admin", "SELECT ID, Note FROM xcTest WHERE ID = @ID", new Dictionary<string, object> { { "@ID", id } }, true);
                table.Rows[0]["Note"] = "saved";
                Assert.Equal(1, db.UpdateDataTable(table));
                Assert.Equal("saved", db.GetDataTable("check", "admin", "SELECT Note FROM xcTest", new Dictionary<string, object>(), true).Rows[0][0]);
                // Inserting the first id again breaks the primary key, and 2627 is SQL Server's
                // error number for a unique key violation.
                Assert.Equal(2627, Assert.Throws<SqlException>(() => db.ExecuteSQLWParams("admin", insert, row(id))).Number);
            }
            finally
            {
                // CloseAll comes before Stop so that connections close while the server still
                // answers.
                db.CloseAll();
                server.Stop();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void NamedStatementFillsAParameterWhoseNameStartsWithAnother()
        {
            // @SIZERAW begins with @SIZE. The expected text shows each parameter filled as a whole
            // name, 2 and 2048, with no part of one name taken for the other.
            var parms = new Dictionary<string, object> { { "@SIZE", 2m }, { "@SIZERAW", 2048m } };
            Assert.Contains("Size= 2, SizeRaw= 2048 ", new xcDataManager().getSQL("SQL", "UPDATE_SIZE_SC", parms));
        }

        [Fact]
        public void FarmStampIsWrittenWhileAnotherConnectionHoldsAReadOfTheFarmInItsTransaction()
        {
            using (var sql = new SqlStandIn())
            {
                var reading = new xcDataManager();
                var writing = new xcDataManager();
                try
                {
                    // One dictionary serves both connections; @STAMP is added later and is used
                    // only by the update.
                    var farm = new Dictionary<string, object> { { "@FARMGUID", Guid.NewGuid() } };
                    reading.OpenConnection("xcAdmin", sql.Admin);
                    reading.ExecuteSQLWParams("xcAdmin", "INSERT INTO xcFarm (FARMGUID, FARMNAME, URL) VALUES (@FARMGUID, 'Sample', 'http://127.0.0.1:8090/')", farm);
                    // The transaction is open and the farm row is being read when the other
                    // connection writes that same row, so the update must complete without waiting
                    // for this transaction to end.
                    reading.BeginTransaction("xcAdmin");
                    using (CPSqlDataReader row = reading.GetDatareaderWParms("xcAdmin", reading.getSQL("SQL", "GET_XCFARM_RECORD_BY_FARMGUID"), farm))
                    {
                        Assert.True(row.Read());
                        // the licence stamp's write, on a connection of its own as the licence data manager opens it
                        writing.OpenConnection("DBCONN", sql.Admin);
                        farm["@STAMP"] = new byte[] { 1, 2, 3 };
                        // This overload takes a statement name from the SQL set instead of SQL
                        // text, and must report one row changed.
                        Assert.Equal(1, writing.ExecuteSQLWParams("DBCONN", "SQL", "UPDATE_STAMP_IN_XCFARM", farm));
                    }
                    // Committed only after the write has returned.
                    reading.CommitTransaction("xcAdmin");
                }
                finally
                {
                    reading.CloseAll();
                    writing.CloseAll();
                }
            }
        }
    }
}
