// SQL Server stand-in: one login's connection. Runs T-SQL batches and procedures statement by statement on the
// SQLite file of its current database (master attached for sysdatabases and the logins). A transaction holds no
// SQLite transaction, which would lock the whole file until it ends: each statement commits as it runs, the tables
// it writes are held from other sessions' writes until the transaction ends (SQL Server's locks hold rows), and
// how to undo each change is kept for a rollback. Other sessions' reads see the changes before that.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public partial class Session : IDisposable
    {

        class Variable
        {
            public string Type;
            public object Value;
        }

        class BatchAbort : Exception
        {
        }

        enum Flow { Next, Break, Continue, Return }

        readonly Engine engine;
        internal readonly string LoginName;
        SqliteConnection connection;
        string database;
        Dictionary<string, Variable> variables = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        HashSet<string> tableVariables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        BatchResult result;
        int? returnStatus;
        bool noCount;
        long rowLimit;
        volatile bool cancelled;

        internal object Identity;
        internal long RowCount;
        internal int TranCount;
        /// <summary>The tables the open transaction has written, with temp triggers (undo0$i, ...) that keep in
        /// temp.sqlsrv_undo the statement that undoes each change of their rows.</summary>
        readonly List<string> written = new List<string>();

        internal Session(Engine engine, string login)
        {
            this.engine = engine;
            LoginName = login;
        }

        public string Database
        {
            get { return database; }
        }

        public bool FmtOnly { get; private set; }

        public bool NoBrowseTable { get; private set; }

        public bool InTransaction
        {
            get { return TranCount > 0; }
        }

        internal string UserName
        {
            get { return IsSysAdmin ? "dbo" : LoginUser; }
        }

        /// <summary>The database user of the session's login (guest when it has none), sysadmin aside.</summary>
        string LoginUser
        {
            get { return (string)Scalar("SELECT name FROM sqlsrv_users WHERE login = @p0", LoginName) ?? "guest"; }
        }

        /// <summary>Runs a batch; parameters (sp_executesql's) are its variables, output ones come back in Value.</summary>
        public BatchResult Execute(string sql, IList<Parameter> parameters)
        {
            BatchResult batch = result = new BatchResult();
            cancelled = false;
            Dictionary<string, Variable> saved = variables;
            HashSet<string> savedTables = tableVariables;
            bool savedNoCount = noCount, savedFmtOnly = FmtOnly, savedNoBrowseTable = NoBrowseTable;
            variables = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
            tableVariables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (Parameter parameter in parameters ?? new Parameter[0])
                {
                    variables[parameter.Name] = new Variable { Type = TypeOf(parameter), Value = ToStorage(parameter.Value) };
                }
                RunList(new Parser(Lexer.Tokenize(sql)).ParseBatch());
            }
            catch (SqlServerError e)
            {
                Fail(e);
            }
            catch (BatchAbort)
            {
            }
            catch (Exception e) when (Unexpected(e, null) != null)
            {
                Fail(Unexpected(e, null));
            }
            finally
            {
                // SET options made inside sp_executesql end with it, as on SQL Server (SqlClient's key-info query sets
                // FMTONLY and NO_BROWSETABLE there and sends no reset)
                if (parameters != null && parameters.Count > 0)
                {
                    noCount = savedNoCount;
                    FmtOnly = savedFmtOnly;
                    NoBrowseTable = savedNoBrowseTable;
                }
                foreach (Parameter parameter in parameters ?? new Parameter[0])
                {
                    if (parameter.IsOutput)
                    {
                        parameter.Value = FromStorage(variables[parameter.Name].Type, variables[parameter.Name].Value);
                    }
                }
                DropTableVariables();
                variables = saved;
                tableVariables = savedTables;
            }
            return batch;
        }

        /// <summary>Runs a stored procedure or a system one; outputs come back in Value, the status in ReturnStatus.</summary>
        public BatchResult ExecuteProcedure(string name, IList<Parameter> parameters)
        {
            BatchResult batch = result = new BatchResult();
            cancelled = false;
            try
            {
                batch.ReturnStatus = CallProcedure(name, parameters ?? new List<Parameter>());
            }
            catch (SqlServerError e)
            {
                Fail(e);
            }
            catch (BatchAbort)
            {
            }
            catch (Exception e) when (Unexpected(e, null) != null)
            {
                Fail(Unexpected(e, null));
            }
            return batch;
        }

        public void BeginTransaction()
        {
            TranCount++;
        }

        public void Commit()
        {
            if (TranCount == 0)
            {
                throw new SqlServerError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            }
            if (--TranCount == 0)
            {
                End(false);
            }
        }

        public void Rollback()
        {
            if (TranCount == 0)
            {
                throw new SqlServerError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            }
            End(true);
        }

        /// <summary>Ends the transaction: its triggers go, a rollback first runs the undo statements (the last change
        /// first, all or none), and its tables are free for other sessions' writes.</summary>
        void End(bool undo)
        {
            TranCount = 0;
            try
            {
                for (int i = 0; i < written.Count; i++)
                {
                    Engine.Run(connection, string.Format("DROP TRIGGER IF EXISTS `undo{0}$i`; DROP TRIGGER IF EXISTS `undo{0}$u`; DROP TRIGGER IF EXISTS `undo{0}$d`", i));
                }
                if (undo && written.Count > 0)
                {
                    List<string> statements = new List<string>();
                    using (SqliteCommand command = Engine.Command(connection, "SELECT statement FROM temp.sqlsrv_undo ORDER BY seq DESC", new object[0]))
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            statements.Add(reader.GetString(0));
                        }
                    }
                    Engine.Run(connection, "BEGIN");
                    try
                    {
                        foreach (string statement in statements)
                        {
                            Engine.Run(connection, statement);
                        }
                    }
                    catch (SqliteException)
                    {
                        Engine.Run(connection, "ROLLBACK");
                        throw;
                    }
                    Engine.Run(connection, "COMMIT");
                }
            }
            finally
            {
                if (written.Count > 0)
                {
                    Engine.Run(connection, "DELETE FROM temp.sqlsrv_undo");
                }
                written.Clear();
                engine.Unlock(this);
            }
        }

        /// <summary>Before a statement writes the table: waits while another session's open transaction holds it;
        /// in a transaction, holds it until the end and adds its undo triggers. Temp tables and table variables are
        /// the session's own; table variables are not rolled back, as on SQL Server.</summary>
        void Write(string table)
        {
            string key = table.ToLowerInvariant();
            if (!key.StartsWith("`#") && !key.StartsWith("`@"))
            {
                engine.Lock(key.Contains(".") ? key : "`db_" + database.ToLowerInvariant() + "`." + key, this, TranCount > 0);
            }
            if (TranCount == 0 || key.StartsWith("`@") || written.Contains(table))
            {
                return;
            }
            List<string> columns = ReadColumns(table).Select(c => Translator.QuoteName(c.Name)).ToList();
            string name = "`undo" + written.Count, log = " BEGIN INSERT INTO sqlsrv_undo (statement) VALUES (";
            Engine.Run(connection, "CREATE TEMP TRIGGER " + name + "$i` AFTER INSERT ON " + table + log
                + Translator.Quote("DELETE FROM " + table + " WHERE rowid = ") + " || NEW.rowid); END; "
                + "CREATE TEMP TRIGGER " + name + "$u` AFTER UPDATE ON " + table + log + Translator.Quote("UPDATE " + table + " SET ") + " || "
                + string.Join(" || ', ' || ", columns.Select(c => Translator.Quote(c + " = ") + " || quote(OLD." + c + ")")) + " || ' WHERE rowid = ' || NEW.rowid); END; "
                + "CREATE TEMP TRIGGER " + name + "$d` AFTER DELETE ON " + table + log + Translator.Quote("INSERT INTO " + table + " (rowid, " + string.Join(", ", columns) + ") VALUES (")
                + " || OLD.rowid || ', ' || " + string.Join(" || ', ' || ", columns.Select(c => "quote(OLD." + c + ")")) + " || ')'); END");
            written.Add(table);
        }

        public void Cancel()
        {
            cancelled = true;
        }

        /// <summary>Closes the connection; an open transaction is rolled back, as SQL Server does when a connection
        /// ends or is reset.</summary>
        public void Dispose()
        {
            if (connection != null)
            {
                try
                {
                    if (TranCount > 0) End(true);
                }
                finally
                {
                    connection.Dispose();
                    connection = null;
                }
            }
        }

        /// <summary>The columns of a table as SQL Server describes them (SqlBulkCopy's metadata).</summary>
        public List<ColumnInfo> DescribeTable(string table)
        {
            return ReadColumns(TableName(table));
        }

        /// <summary>A table's name as the client sends it, translated for SQLite.</summary>
        string TableName(string table)
        {
            List<Token> tokens = Lexer.Tokenize(table);
            return new Translator(this, tokens).Range(0, tokens.Count);
        }

        /// <summary>Inserts the rows (values in the columns' order) into the table, all or none.</summary>
        public int BulkInsert(string table, IList<ColumnInfo> columns, IList<object[]> rows)
        {
            string name = TableName(table);
            string sql = "INSERT INTO " + name + " (" + string.Join(", ", columns.Select(c => Translator.QuoteName(c.Name))) + ") VALUES ("
                + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            Write(name);
            Engine.Run(connection, "BEGIN");
            try
            {
                foreach (object[] row in rows)
                {
                    Engine.Run(connection, sql, row.Select(ToStorage).ToArray());
                }
                Engine.Run(connection, "COMMIT");
            }
            catch (SqliteException e)
            {
                Engine.Run(connection, "ROLLBACK");
                throw Map(e);
            }
            return rows.Count;
        }

        // ---- databases -------------------------------------------------------------------------------------

        internal void Use(string name)
        {
            string found = engine.DatabaseName(name);
            if (found == null)
            {
                throw new SqlServerError(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
            }
            // A USE inside an open transaction fails here with error 3902; SQL Server lets a
            // session change its database in the middle of a transaction.
            if (TranCount > 0)
            {
                throw new SqlServerError(3902, "USE of another database is not possible inside a transaction here.");
            }
            SqliteConnection opened = Engine.Open(engine.FileOf(found));
            try
            {
                if (!found.Equals("master", StringComparison.OrdinalIgnoreCase))
                {
                    Engine.Run(opened, "ATTACH DATABASE @p0 AS master", engine.FileOf("master"));
                }
                Engine.Run(opened, @"CREATE TABLE IF NOT EXISTS sqlsrv_procs (name nvarchar(128) COLLATE NOCASE PRIMARY KEY, text ntext);
                    CREATE TABLE IF NOT EXISTS sqlsrv_functions (name nvarchar(128) COLLATE NOCASE PRIMARY KEY, text ntext);
                    CREATE TABLE IF NOT EXISTS sqlsrv_identity (tbl nvarchar(128) COLLATE NOCASE PRIMARY KEY, last bigint, increment bigint);
                    CREATE TABLE IF NOT EXISTS sqlsrv_users (name nvarchar(128) COLLATE NOCASE PRIMARY KEY, login nvarchar(128) COLLATE NOCASE);
                    CREATE TABLE IF NOT EXISTS sqlsrv_role_members (role nvarchar(128) COLLATE NOCASE, member nvarchar(128) COLLATE NOCASE, PRIMARY KEY (role, member));
                    CREATE TABLE IF NOT EXISTS sqlsrv_permissions (permission nvarchar(128) COLLATE NOCASE, object nvarchar(256) COLLATE NOCASE, grantee nvarchar(128) COLLATE NOCASE, PRIMARY KEY (permission, object, grantee));
                    CREATE TEMP TABLE IF NOT EXISTS sqlsrv_identity (tbl nvarchar(128) COLLATE NOCASE PRIMARY KEY, last bigint, increment bigint);
                    CREATE TEMP TABLE IF NOT EXISTS sqlsrv_undo (seq INTEGER PRIMARY KEY, statement text);
                    CREATE TEMP VIEW sysobjects AS SELECT name, rowid AS id, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS xtype, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type
                        FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlsrv!_%' ESCAPE '!' AND name NOT LIKE 'sqlite!_%' ESCAPE '!'
                        UNION ALL SELECT name, rowid + 1000000, 'P', 'P' FROM main.sqlsrv_procs UNION ALL SELECT name, rowid + 2000000, 'IF', 'IF' FROM main.sqlsrv_functions;
                    CREATE TEMP VIEW sysusers AS SELECT name, rowid + 4 AS uid, 1 AS islogin, 0 AS issqlrole FROM main.sqlsrv_users
                        UNION ALL SELECT 'dbo', 1, 1, 0 UNION ALL SELECT 'guest', 2, 0, 0 UNION ALL SELECT 'public', 0, 0, 1;
                    CREATE TEMP VIEW ""sys.tables"" AS SELECT name, rowid AS object_id FROM main.sqlite_master
                        WHERE type = 'table' AND name NOT LIKE 'sqlsrv!_%' ESCAPE '!' AND name NOT LIKE 'sqlite!_%' ESCAPE '!';
                    CREATE TEMP VIEW ""sys.partitions"" AS SELECT t.object_id AS partition_id, t.object_id, 1 AS index_id,
                        (SELECT ifnull(sum(d.ncell), 0) FROM dbstat('main') d WHERE d.name = t.name AND d.pagetype = 'leaf') AS rows FROM ""sys.tables"" t;
                    CREATE TEMP VIEW ""sys.allocation_units"" AS SELECT t.object_id AS container_id,
                        (SELECT (ifnull(sum(d.pgsize), 0) + 8191) / 8192 FROM dbstat('main') d, main.sqlite_master i WHERE d.name = i.name AND i.tbl_name = t.name) AS used_pages FROM ""sys.tables"" t;
                    CREATE TEMP VIEW ""sys.database_files"" AS SELECT 1 AS file_id, @p1 AS name, 0 AS type, (p.page_count * s.page_size + 8191) / 8192 AS size
                        FROM pragma_page_count() p, pragma_page_size() s;
                    CREATE TEMP VIEW ""INFORMATION_SCHEMA.COLUMNS"" AS SELECT @p1 AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, o.name COLLATE NOCASE AS TABLE_NAME, c.name COLLATE NOCASE AS COLUMN_NAME,
                        c.cid + 1 AS ORDINAL_POSITION, CASE WHEN c.""notnull"" = 1 OR c.type LIKE '% identity%' THEN 'NO' ELSE 'YES' END AS IS_NULLABLE,
                        rtrim(substr(c.type, 1, CASE WHEN instr(c.type, '(') > 0 THEN instr(c.type, '(') - 1 WHEN instr(c.type, ' ') > 0 THEN instr(c.type, ' ') - 1 ELSE length(c.type) END)) AS DATA_TYPE
                        FROM main.sqlite_master o, pragma_table_info(o.name) c WHERE o.type = 'table' AND o.name NOT LIKE 'sqlsrv!_%' ESCAPE '!' AND o.name NOT LIKE 'sqlite!_%' ESCAPE '!';".Replace("@p1", Translator.Quote(found)));
            }
            catch
            {
                opened.Dispose();
                throw;
            }
            SqliteConnection previous = connection;
            string previousDatabase = database;
            connection = opened;
            database = found;
            if (!found.Equals("master", StringComparison.OrdinalIgnoreCase) && !IsSysAdmin && Scalar("SELECT 1 FROM sqlsrv_users WHERE login = @p0", LoginName) == null)
            {
                connection = previous;
                database = previousDatabase;
                opened.Dispose();
                throw new SqlServerError(916, "The server principal \"" + LoginName + "\" is not able to access the database \"" + found + "\" under the current security context.", 14);
            }
            if (previous != null)
            {
                previous.Dispose();
            }
        }

        internal object Scalar(string sql, params object[] values)
        {
            return Engine.Scalar(connection, sql, values);
        }

        string MasterTable(string table)
        {
            return database.Equals("master", StringComparison.OrdinalIgnoreCase) ? table : "master." + table;
        }

        static readonly HashSet<string> MasterObjects = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "sysdatabases", "syslogins", "sys.databases", "sqlsrv_server_role_members"
        };

        /// <summary>The SQLite name of a table or view, with the schema of database db when that is not the current one.</summary>
        internal string Qualify(string name, string db = null)
        {
            if (MasterObjects.Contains(name) && (db == null || db.Equals("master", StringComparison.OrdinalIgnoreCase)))
            {
                return MasterTable(Translator.QuoteName(name));
            }
            if (db == null || db.Equals(database, StringComparison.OrdinalIgnoreCase) || db.Equals("tempdb", StringComparison.OrdinalIgnoreCase))
            {
                return Translator.QuoteName(name);
            }
            string found = engine.DatabaseName(db);
            if (found == null)
            {
                throw new SqlServerError(208, "Invalid object name '" + db + ".dbo." + name + "'.");
            }
            string schema = "db_" + found.ToLowerInvariant();
            if (Scalar("SELECT 1 FROM pragma_database_list WHERE name = @p0", schema) == null)
            {
                // A database that is not attached yet cannot be named inside a transaction here.
                // SQL Server accepts three-part names of other databases within a transaction.
                if (TranCount > 0)
                {
                    throw new SqlServerError(3902, "Database '" + found + "' can't be reached inside a transaction here.");
                }
                Engine.Run(connection, "ATTACH DATABASE @p0 AS " + Translator.QuoteName(schema), engine.FileOf(found));
            }
            return Translator.QuoteName(schema) + "." + Translator.QuoteName(name);
        }

        /// <summary>IS_SRVROLEMEMBER: whether the login is in the server role; null for no such role or login.</summary>
        internal object IsServerRoleMember(string role, string login)
        {
            if (!Engine.ServerRoles.Contains(role, StringComparer.OrdinalIgnoreCase) || engine.MasterScalar("SELECT 1 FROM syslogins WHERE name = @p0", login) == null)
            {
                return null;
            }
            return role.Equals("public", StringComparison.OrdinalIgnoreCase)
                || engine.MasterScalar("SELECT 1 FROM sqlsrv_server_role_members WHERE role = @p0 AND member = @p1", role, login) != null ? 1L : 0L;
        }

        /// <summary>IS_ROLEMEMBER: whether the user (the session's own when null; a database user or the login of
        /// one) is in the fixed database role; sysadmins are in every role; null for no such role.</summary>
        internal object IsMember(string role, string principal)
        {
            if (!FixedRoles.Contains(role, StringComparer.OrdinalIgnoreCase))
            {
                return null;
            }
            if (principal == null && IsSysAdmin)
            {
                return 1L;
            }
            string user = principal == null ? LoginUser : (string)Scalar("SELECT name FROM sqlsrv_users WHERE name = @p0 OR login = @p0", principal) ?? principal;
            return InRole(role, user) ? 1L : 0L;
        }

        bool InRole(string role, string user)
        {
            return Scalar("SELECT 1 FROM sqlsrv_role_members WHERE role = @p0 AND member = @p1", role, user) != null;
        }

        bool IsSysAdmin
        {
            get { return 1L.Equals(IsServerRoleMember("sysadmin", LoginName)); }
        }

        // ---- variables ---------------------------------------------------------------------------------------

        internal bool IsTableVariable(string name)
        {
            return tableVariables.Contains(name);
        }

        internal object GetVariable(string name)
        {
            Variable variable;
            if (!variables.TryGetValue(name, out variable))
            {
                throw new SqlServerError(137, "Must declare the scalar variable \"" + name + "\".", 15);
            }
            return variable.Value;
        }

        internal string VariableType(string name)
        {
            Variable variable;
            return variables.TryGetValue(name, out variable) ? variable.Type : null;
        }

        void SetVariable(string name, object value)
        {
            Variable variable;
            if (!variables.TryGetValue(name, out variable))
            {
                throw new SqlServerError(137, "Must declare the scalar variable \"" + name + "\".", 15);
            }
            variable.Value = variable.Type == null || value == null ? value : SqlFunctions.Convert_(variable.Type, value, null);
        }

        static string TypeOf(Parameter parameter)
        {
            string type = (parameter.TypeName ?? "").ToLowerInvariant();
            if (type == "decimal" || type == "numeric")
            {
                return type + "(" + parameter.Precision + "," + parameter.Scale + ")";
            }
            if (type.EndsWith("char") || type.EndsWith("binary"))
            {
                return type + (parameter.Length > 0 ? "(" + parameter.Length + ")" : "(max)");
            }
            return type.Length == 0 ? null : type;
        }

        /// <summary>A value as SQLite keeps it: guids as upper-case text, datetimes as sortable text, bits as 0/1.</summary>
        internal static object ToStorage(object value)
        {
            if (value == null || value is DBNull) return null;
            if (value is Guid) return value.ToString().ToUpperInvariant();
            if (value is DateTime) return SqlFunctions.Format((DateTime)value);
            if (value is bool) return (bool)value ? 1L : 0L;
            if (value is int || value is short || value is byte || value is long) return Convert.ToInt64(value);
            // A decimal with a fraction, or one too large for a long, is kept as a double here.
            // Past about 15 significant digits it comes back rounded. SQL Server's decimal keeps
            // every digit up to its precision.
            if (value is decimal) return decimal.Truncate((decimal)value) == (decimal)value && Math.Abs((decimal)value) < long.MaxValue ? (object)(long)(decimal)value : (double)(decimal)value;
            if (value is float) return (double)(float)value;
            return value;
        }

        /// <summary>A stored value as the T-SQL type's CLR value.</summary>
        internal static object FromStorage(string type, object value)
        {
            if (value == null || value is DBNull) return null;
            string name = (type ?? "").Split('(', ' ')[0].ToLowerInvariant();
            try
            {
                switch (name)
                {
                    case "int": return Convert.ToInt32(value is string ? SqlFunctions.Convert_("int", value, null) : value);
                    case "bigint": return Convert.ToInt64(value is string ? SqlFunctions.Convert_("bigint", value, null) : value);
                    case "smallint": return Convert.ToInt16(value);
                    case "tinyint": return Convert.ToByte(value);
                    case "bit": return value is bool ? value : value is string ? ((string)value == "1" || ((string)value).Equals("true", StringComparison.OrdinalIgnoreCase)) : (object)(Convert.ToInt64(value) != 0);
                    case "float": return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    case "real": return Convert.ToSingle(value, CultureInfo.InvariantCulture);
                    case "decimal": case "numeric": case "money": case "smallmoney": return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                    case "uniqueidentifier": return value is Guid ? value : value is byte[] ? new Guid((byte[])value) : (object)new Guid(Convert.ToString(value));
                    case "datetime": case "smalldatetime": case "date": case "datetime2":
                        {
                            DateTime? date = SqlFunctions.ToDate(value);
                            if (date == null) throw new SqlServerError(241, "Conversion failed when converting date and/or time from character string.");
                            return date.Value;
                        }
                    case "varbinary": case "binary": case "image": case "timestamp":
                        return value is byte[] ? value : System.Text.Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    default:
                        if (value is DateTime) return SqlFunctions.Format((DateTime)value);
                        if (value is Guid) return value.ToString().ToUpperInvariant();
                        if (value is double) return ((double)value).ToString("R", CultureInfo.InvariantCulture);
                        return value is byte[] ? (object)System.Text.Encoding.Unicode.GetString((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException)
            {
                throw new SqlServerError(245, "Conversion failed when converting the value '" + value + "' to data type " + name + ".");
            }
        }

        void DropTableVariables()
        {
            foreach (string table in tableVariables)
            {
                Engine.Run(connection, "DROP TABLE IF EXISTS temp." + Translator.QuoteName(table));
            }
        }

        // ---- running statements ------------------------------------------------------------------------------

        void Fail(SqlServerError error)
        {
            result.Statements.Add(new StatementResult { Error = error });
        }

        Flow RunList(List<Statement> statements)
        {
            foreach (Statement statement in statements)
            {
                Flow flow = Run(statement);
                if (flow != Flow.Next)
                {
                    return flow;
                }
            }
            return Flow.Next;
        }

        Flow Run(Statement statement)
        {
            if (cancelled)
            {
                throw new BatchAbort();
            }
            try
            {
                switch (statement.Kind)
                {
                    case "BLOCK":
                        return RunList(statement.Body);
                    case "IF":
                        if (Condition(statement.Tokens))
                        {
                            return Run(statement.Then);
                        }
                        return statement.Else != null ? Run(statement.Else) : Flow.Next;
                    case "WHILE":
                        while (Condition(statement.Tokens))
                        {
                            Flow flow = Run(statement.Then);
                            if (flow == Flow.Break) break;
                            if (flow == Flow.Return) return flow;
                            if (cancelled) throw new BatchAbort();
                        }
                        return Flow.Next;
                }
                return RunSimple(statement.Tokens);
            }
            catch (SqliteException e)
            {
                return Failed(Map(e));
            }
            catch (SqlServerError e)
            {
                return Failed(e);
            }
            catch (Exception e) when (Unexpected(e, statement.Tokens) != null)
            {
                return Failed(Unexpected(e, statement.Tokens));
            }
        }

        /// <summary>The SQL Server error for a statement whose form or values the engine could not take: a statement
        /// cut short is a syntax error naming it, a value of the wrong form a conversion error; null for others.</summary>
        static SqlServerError Unexpected(Exception e, List<Token> tokens)
        {
            if (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return new SqlServerError(245, "Conversion failed: " + e.Message);
            }
            if (e is ArgumentOutOfRangeException || e is IndexOutOfRangeException || e is NullReferenceException)
            {
                return new SqlServerError(102, tokens == null ? "Incorrect syntax near the end of the batch."
                    : "Incorrect syntax in the statement that starts '" + string.Join(" ", tokens.Take(6)) + "'.", 15);
            }
            return null;
        }

        Flow Failed(SqlServerError error)
        {
            Fail(error);
            switch (error.Number)
            {
                case 102: case 156: case 137: case 207: case 208: case 195: case 174: case 155: case 243: case 245: case 241: case 8169: case 2812: case 8114:
                    throw new BatchAbort();
            }
            return Flow.Next;
        }

        bool Condition(List<Token> tokens)
        {
            Translator translator = new Translator(this, tokens);
            object value = Evaluate("SELECT CASE WHEN " + translator.Range(0, tokens.Count) + " THEN 1 ELSE 0 END", translator.Values);
            return Convert.ToInt64(value) == 1;
        }

        object Evaluate(string sql, Dictionary<string, object> values)
        {
            using (SqliteCommand command = Prepare(sql, values))
            {
                object value = command.ExecuteScalar();
                CheckFunctions();
                return value is DBNull ? null : value;
            }
        }

        /// <summary>The value of the expression tokens[from, to).</summary>
        object Evaluate(List<Token> tokens, int from, int to)
        {
            Translator translator = new Translator(this, tokens);
            return Evaluate("SELECT " + translator.Range(from, to), translator.Values);
        }

        SqliteCommand Prepare(string sql, Dictionary<string, object> values)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (KeyValuePair<string, object> value in values)
            {
                command.Parameters.AddWithValue(value.Key, ToStorage(value.Value) ?? DBNull.Value);
            }
            SqlFunctions.PendingError = null;
            return command;
        }

        static void CheckFunctions()
        {
            SqlServerError error = SqlFunctions.PendingError;
            SqlFunctions.PendingError = null;
            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>SQLite's error as the SQL Server error a caller expects.</summary>
        SqlServerError Map(SqliteException e)
        {
            if (SqlFunctions.PendingError != null)
            {
                SqlServerError pending = SqlFunctions.PendingError;
                SqlFunctions.PendingError = null;
                return pending;
            }
            string message = e.Message;
            Func<string, string> after = marker => message.Substring(message.IndexOf(marker) + marker.Length).Split('\r', '\n')[0].Trim();
            if (message.Contains("no such table: "))
            {
                return new SqlServerError(208, "Invalid object name '" + after("no such table: ").Replace("main.", "").Replace("temp.", "") + "'.");
            }
            if (message.Contains("no such column: "))
            {
                return new SqlServerError(207, "Invalid column name '" + after("no such column: ").Split('.').Last() + "'.");
            }
            if (message.Contains("UNIQUE constraint failed: "))
            {
                string[] columns = after("UNIQUE constraint failed: ").Split(',');
                string table = columns[0].Trim().Split('.')[0];
                // a unique index made by CREATE UNIQUE INDEX (named table$index) is 2601, a key constraint 2627
                string keyColumns = string.Join(",", columns.Select(c => c.Trim().Split('.').Last()));
                object index = Scalar("SELECT i.name FROM pragma_index_list(@p0) i WHERE i.[unique] = 1 AND i.name LIKE @p1 ESCAPE '!'"
                    + " AND (SELECT group_concat(name, ',') FROM (SELECT name FROM pragma_index_info(i.name) ORDER BY seqno)) = @p2", table, table.Replace("_", "!_") + "$%", keyColumns);
                if (index != null)
                {
                    return new SqlServerError(2601, "Cannot insert duplicate key row in object 'dbo." + table + "' with unique index '" + ((string)index).Substring(table.Length + 1) + "'.", 14);
                }
                return new SqlServerError(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint on (" + string.Join(", ", columns.Select(c => c.Trim().Split('.').Last()))
                    + "). Cannot insert duplicate key in object 'dbo." + table + "'.", 14);
            }
            if (message.Contains("NOT NULL constraint failed: "))
            {
                string[] column = after("NOT NULL constraint failed: ").Split('.');
                return new SqlServerError(515, "Cannot insert the value NULL into column '" + column.Last() + "', table '" + database + ".dbo." + column[0]
                    + "'; column does not allow nulls. INSERT fails.");
            }
            if (message.Contains("already exists"))
            {
                string name = message.Contains("\"") ? message.Split('"')[1] : after("table ").Split(' ')[0];
                return new SqlServerError(2714, "There is already an object named '" + name.Replace("main.", "").Trim('`') + "' in the database.");
            }
            if (message.Contains("no such function: "))
            {
                return new SqlServerError(195, "'" + after("no such function: ") + "' is not a recognized built-in function name.", 15);
            }
            if (message.Contains("syntax error"))
            {
                return new SqlServerError(102, "Incorrect syntax: " + message.Replace("\r\n", " ").Replace("\n", " "), 15);
            }
            if (message.Contains("locked") || message.Contains("busy"))
            {
                return new SqlServerError(1222, "Lock request time out period exceeded. " + message);
            }
            if (message.Contains("FOREIGN KEY"))
            {
                return new SqlServerError(547, "The statement conflicted with a FOREIGN KEY constraint.");
            }
            if (message.Contains("CHECK constraint failed"))
            {
                return new SqlServerError(547, "The statement conflicted with the CHECK constraint.");
            }
            return new SqlServerError(50000, message.Replace("\r\n", " ").Replace("\n", " "));
        }

        void Add(StatementResult statement)
        {
            result.Statements.Add(statement);
        }

        void Count(long rows)
        {
            RowCount = rows;
            if (!noCount)
            {
                Add(new StatementResult { RowCount = (int)rows });
            }
        }

        Flow RunSimple(List<Token> tokens)
        {
            Token head = tokens[0];
            switch (head.Text.ToUpperInvariant())
            {
                case "SELECT": Select(tokens); return Flow.Next;
                case "INSERT": case "UPDATE": case "DELETE": case "TRUNCATE": Change(tokens); return Flow.Next;
                case "DECLARE": Declare(tokens); return Flow.Next;
                case "SET": Set(tokens); return Flow.Next;
                case "EXEC": case "EXECUTE": Exec(tokens); return Flow.Next;
                case "CREATE": Create(tokens); return Flow.Next;
                case "DROP": Drop(tokens); return Flow.Next;
                case "ALTER": Alter(tokens); return Flow.Next;
                case "GRANT": Grant(tokens); return Flow.Next;
                case "USE":
                    Use(tokens.Count == 2 ? tokens[1].Text : null);
                    Add(new StatementResult { NewDatabase = database });
                    return Flow.Next;
                case "PRINT":
                    Add(new StatementResult { Message = Convert.ToString(FromStorage("nvarchar", Evaluate(tokens, 1, tokens.Count))) });
                    return Flow.Next;
                case "RETURN":
                    returnStatus = tokens.Count > 1 ? Convert.ToInt32(Evaluate(tokens, 1, tokens.Count)) : 0;
                    return Flow.Return;
                case "BREAK": return Flow.Break;
                case "CONTINUE": return Flow.Continue;
                case "BEGIN": BeginTransaction(); return Flow.Next;
                case "COMMIT": Commit(); return Flow.Next;
                case "ROLLBACK": Rollback(); return Flow.Next;
            }
            throw Parser.Syntax(head);
        }

        // ---- SELECT and DML ----------------------------------------------------------------------------------

        void Select(List<Token> tokens)
        {
            Translator translator = new Translator(this, tokens);
            int n = tokens.Count;
            int first = translator.ListStart(0, n);
            if (first + 1 < n && tokens[first].Kind == TokenKind.Variable && !tokens[first].Text.StartsWith("@@") && tokens[first + 1].IsSymbol("="))
            {
                AssignSelect(translator, tokens, first);
                return;
            }
            int into = translator.Find(1, n, "INTO", "FROM");
            if (into < n && tokens[into].Is("INTO"))
            {
                // SELECT ... INTO is refused here with error 102. SQL Server runs it and creates
                // the new table from the select list.
                throw new SqlServerError(102, "Incorrect syntax near 'INTO': SELECT ... INTO is not served here.", 15);
            }
            string sql = translator.Range(0, n);
            List<Translator.SelectItem> items = translator.SelectItems(0, n, ColumnTypes(tokens));
            using (SqliteCommand command = Prepare(sql, translator.Values))
            {
                ResultSet rows = Read(command, items, FmtOnly);
                RowCount = rows.Rows.Count;
                Add(new StatementResult { Rows = rows, Browse = NoBrowseTable });
                if (!noCount && !FmtOnly)
                {
                    Add(new StatementResult { RowCount = rows.Rows.Count });
                }
            }
        }

        /// <summary>SELECT @a = expr, @b = expr [FROM ...]: each row assigns, the last one stays.</summary>
        void AssignSelect(Translator translator, List<Token> tokens, int first)
        {
            int n = tokens.Count;
            int end = translator.Find(first, n, "FROM", "WHERE", "GROUP", "ORDER", "UNION", "HAVING");
            List<string> targets = new List<string>();
            List<Token> query = tokens.GetRange(0, first);
            foreach (int[] item in translator.Split(first, end))
            {
                if (tokens[item[0]].Kind != TokenKind.Variable || item[1] - item[0] < 3 || !tokens[item[0] + 1].IsSymbol("="))
                {
                    throw new SqlServerError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", 15);
                }
                GetVariable(tokens[item[0]].Text);
                targets.Add(tokens[item[0]].Text);
                if (query.Count > first) query.Add(new Token { Kind = TokenKind.Symbol, Text = "," });
                query.AddRange(tokens.GetRange(item[0] + 2, item[1] - item[0] - 2));
            }
            query.AddRange(tokens.GetRange(end, n - end));
            translator = new Translator(this, query);
            string sql = translator.Range(0, query.Count);
            long rows = 0;
            using (SqliteCommand command = Prepare(sql, translator.Values))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    rows++;
                    for (int i = 0; i < targets.Count; i++)
                    {
                        SetVariable(targets[i], Raw(reader, i));
                    }
                }
            }
            CheckFunctions();
            RowCount = rows;
        }

        /// <summary>A value as SQLite stored it (the reader would turn declared types into CLR values).</summary>
        static object Raw(SqliteDataReader reader, int i)
        {
            object value;
            try
            {
                value = reader.GetValue(i);
            }
            catch (FormatException)
            {
                throw new SqlServerError(245, "Conversion failed for the column '" + reader.GetName(i) + "'.");
            }
            return ToStorage(value);
        }

        /// <summary>Looks a column name up in the tables the statement names, for its declared type, then in the
        /// select lists of its derived tables (FROM (SELECT ...) AS a).</summary>
        Func<string, string> ColumnTypes(List<Token> tokens)
        {
            Dictionary<string, string> types = null;
            Func<string, string> lookup = null;
            lookup = column =>
            {
                if (types == null)
                {
                    types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    List<int> derived = new List<int>();
                    Translator translator = new Translator(this, tokens);
                    for (int i = 1; i < tokens.Count; i++)
                    {
                        if ((tokens[i - 1].Is("FROM") || tokens[i - 1].Is("JOIN")) && tokens[i].IsSymbol("(") && i + 1 < tokens.Count && tokens[i + 1].Is("SELECT"))
                        {
                            derived.Add(i);
                        }
                        if (!(tokens[i - 1].Is("FROM") || tokens[i - 1].Is("JOIN") || tokens[i - 1].IsSymbol(",")) || !(tokens[i].IsName || tokens[i].Kind == TokenKind.Variable))
                        {
                            continue;
                        }
                        try
                        {
                            string table = translator.Range(i, NameEnd(tokens, i));
                            foreach (ColumnInfo info in TableColumns(table))
                            {
                                if (info.BaseColumn != null && !types.ContainsKey(info.Name)) types[info.Name] = info.TypeName + (info.Length != 0 && HasLength(info.TypeName) ? "(" + (info.Length < 0 ? "max" : info.Length.ToString()) + ")" : "");
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    foreach (int open in derived)
                    {
                        List<Translator.SelectItem> items = translator.SelectItems(open + 1, translator.Match(open), lookup);
                        foreach (Translator.SelectItem item in items ?? new List<Translator.SelectItem>())
                        {
                            string found = item.Name == "" || types.ContainsKey(item.Name) ? null : item.Type();
                            if (found != null) types[item.Name] = found;
                        }
                    }
                }
                string type;
                return types.TryGetValue(column, out type) ? type : null;
            };
            return lookup;
        }

        List<ColumnInfo> TableColumns(string table)
        {
            if (table.Contains("("))
            {
                return new List<ColumnInfo>();
            }
            return ReadColumns(table);
        }

        List<ColumnInfo> ReadColumns(string table)
        {
            using (SqliteCommand command = Engine.Command(connection, "SELECT * FROM " + table + " LIMIT 0", new object[0]))
            {
                return Read(command, null, true).Columns;
            }
        }

        static bool HasLength(string type)
        {
            return type.EndsWith("char") || type.EndsWith("binary");
        }

        /// <summary>Sets a column's type from its declared text ("nvarchar(50)", "int identity", "decimal(10,2)").</summary>
        static void SetType(ColumnInfo column, string declared)
        {
            string text = declared.ToLowerInvariant().Trim();
            if (text.Contains(" identity"))
            {
                column.IsIdentity = true;
                column.Nullable = false;
                text = text.Replace(" identity", "");
            }
            string[] parts = text.Split('(', ',', ')');
            column.TypeName = parts[0].Trim();
            int length = 0;
            if (parts.Length > 1)
            {
                string first = parts[1].Trim();
                length = first == "max" ? -1 : int.Parse(first, CultureInfo.InvariantCulture);
            }
            switch (column.TypeName)
            {
                case "char": case "varchar": case "nchar": case "nvarchar": case "binary": case "varbinary":
                    // A varchar, nvarchar or varbinary with no length is described here as 30
                    // long. SQL Server makes a column or variable declared that way 1 long, and
                    // uses 30 only in CAST and CONVERT.
                    column.Length = parts.Length > 1 ? length : column.TypeName == "char" || column.TypeName == "nchar" || column.TypeName == "binary" ? 1 : 30;
                    break;
                case "sysname":
                    column.TypeName = "nvarchar";
                    column.Length = 128;
                    break;
                case "decimal": case "numeric":
                    column.Precision = (byte)(parts.Length > 1 ? length : 18);
                    column.Scale = (byte)(parts.Length > 2 ? int.Parse(parts[2].Trim(), CultureInfo.InvariantCulture) : 0);
                    break;
                case "date": case "datetime2": case "smalldatetime":
                    // The date, datetime2 and smalldatetime types are all described here as
                    // datetime. SQL Server keeps each as a type of its own, with its own range and
                    // precision.
                    column.TypeName = "datetime";
                    break;
                case "integer":
                    column.TypeName = "int";
                    break;
                case "ntext": case "text": case "image": case "xml":
                    column.Length = -1;
                    break;
            }
        }

        /// <summary>Reads a result set: declared columns typed as declared, expressions by the select list's hints
        /// or else by their values; values made the CLR values of their T-SQL types.</summary>
        ResultSet Read(SqliteCommand command, List<Translator.SelectItem> items, bool schemaOnly)
        {
            ResultSet set = new ResultSet();
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                DataTable schema;
                try
                {
                    schema = reader.GetSchemaTable();
                }
                catch (SqliteException)
                {
                    schema = null;
                }
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    ColumnInfo column = new ColumnInfo { Name = reader.GetName(i) };
                    string declared = reader.GetDataTypeName(i);
                    DataRow info = schema == null ? null : schema.Rows[i];
                    string baseTable = info == null ? null : info["BaseTableName"] as string;
                    if (!string.IsNullOrEmpty(declared) && !string.IsNullOrEmpty(baseTable))
                    {
                        SetType(column, declared);
                        if (!baseTable.StartsWith("sqlsrv_") && !baseTable.StartsWith("sqlite_"))
                        {
                            column.BaseTable = baseTable;
                            column.BaseColumn = info["BaseColumnName"] as string;
                            column.IsKey = info["IsKey"] is bool && (bool)info["IsKey"];
                        }
                        if (info["AllowDBNull"] is bool && !(bool)info["AllowDBNull"]) column.Nullable = false;
                    }
                    else if (items != null && i < items.Count)
                    {
                        string type = items[i].Type();
                        if (type != null) SetType(column, type);
                    }
                    if (items != null && i < items.Count)
                    {
                        column.Name = items[i].Name;
                    }
                    set.Columns.Add(column);
                }
                if (!schemaOnly)
                {
                    while ((rowLimit == 0 || set.Rows.Count < rowLimit) && reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                        {
                            row[i] = Raw(reader, i);
                        }
                        set.Rows.Add(row);
                    }
                }
            }
            CheckFunctions();
            for (int i = 0; i < set.Columns.Count; i++)
            {
                ColumnInfo column = set.Columns[i];
                if (column.TypeName == null)
                {
                    SetType(column, Infer(set.Rows.Select(r => r[i])));
                }
                // SQLite keeps text longer than the declared length (nothing here cuts it): such a column is sent as
                // long as its longest value, or as max past what the type's fixed lengths hold
                int longest = set.Rows.Max(r => (int?)(r[i] is string ? ((string)r[i]).Length : r[i] is byte[] ? ((byte[])r[i]).Length : 0)) ?? 0;
                if (column.Length > 0 && longest > column.Length && HasLength(column.TypeName))
                {
                    column.Length = longest > (column.TypeName.StartsWith("n") ? 4000 : 8000) ? -1 : longest;
                }
                foreach (object[] row in set.Rows)
                {
                    row[i] = FromStorage(column.TypeName, row[i]);
                }
            }
            return set;
        }

        static string Infer(IEnumerable<object> values)
        {
            string type = null;
            foreach (object value in values)
            {
                if (value is long) type = type == "float" ? type : (long)value > int.MaxValue || (long)value < int.MinValue || type == "bigint" ? "bigint" : "int";
                else if (value is double) type = "float";
                else if (value is string) return "nvarchar(4000)";
                else if (value is byte[]) return "varbinary(max)";
            }
            return type ?? "int";
        }

        void Change(List<Token> tokens)
        {
            Translator translator = new Translator(this, tokens);
            int n = tokens.Count;
            string sql, changed;
            string table = null;
            if (tokens[0].Is("INSERT"))
            {
                int start = tokens[1].Is("INTO") ? 2 : 1;
                int end = NameEnd(tokens, start);
                changed = table = translator.Range(start, end);
                if (translator.Find(end, n, "EXEC", "EXECUTE") < n)
                {
                    // INSERT ... EXEC is refused here with error 102. SQL Server runs the
                    // procedure and inserts the rows of its result sets.
                    throw new SqlServerError(102, "Incorrect syntax near 'EXEC': INSERT ... EXEC is not served here.", 15);
                }
                sql = "INSERT INTO " + table + " " + translator.Range(end, n);
            }
            else if (tokens[0].Is("DELETE"))
            {
                int start = tokens[1].Is("FROM") ? 2 : 1;
                int end = NameEnd(tokens, start);
                changed = translator.Range(start, end);
                int from = translator.Find(end, n, "FROM");
                if (from < n)
                {
                    // DELETE target FROM table [alias] JOIN ...: the target's rows that the joined FROM finds.
                    string target = tokens[end - 1].Text;
                    string source = target;
                    for (int i = from + 1; i < n; i++)
                    {
                        if (tokens[i].IsName && tokens[i].Text.Equals(target, StringComparison.OrdinalIgnoreCase) && (i + 1 >= n || !tokens[i + 1].IsSymbol(".")))
                        {
                            int alias = i + 1 < n && tokens[i + 1].Is("AS") ? i + 2 : i + 1;
                            if (alias < n && tokens[alias].IsName && !Translator.IsKeyword(tokens[alias])) source = tokens[alias].Text;
                            break;
                        }
                    }
                    sql = "DELETE FROM " + translator.Range(start, end) + " WHERE rowid IN (SELECT " + Translator.QuoteName(source) + ".rowid FROM " + translator.Range(from + 1, n) + ")";
                }
                else
                {
                    sql = "DELETE FROM " + translator.Range(start, n);
                }
            }
            else if (tokens[0].Is("TRUNCATE"))
            {
                if (!tokens[1].Is("TABLE")) throw Parser.Syntax(tokens[1]);
                changed = translator.Range(2, n);
                sql = "DELETE FROM " + changed;
            }
            else
            {
                changed = translator.Range(1, NameEnd(tokens, 1));
                sql = translator.Range(0, n);
            }
            if (FmtOnly)
            {
                return;
            }
            Write(changed);
            long rows;
            using (SqliteCommand command = Prepare(sql, translator.Values))
            {
                rows = command.ExecuteNonQuery();
            }
            CheckFunctions();
            if (table != null && rows > 0)
            {
                string identity = TableColumns(table).Where(c => c.IsIdentity).Select(c => c.Name).FirstOrDefault();
                if (identity != null)
                {
                    Identity = Scalar("SELECT " + Translator.QuoteName(identity) + " FROM " + table + " WHERE rowid = last_insert_rowid()");
                }
            }
            Count(rows);
        }

        // ---- variables and options ---------------------------------------------------------------------------

        void Declare(List<Token> tokens)
        {
            Translator translator = new Translator(this, tokens);
            foreach (int[] item in translator.Split(1, tokens.Count))
            {
                int i = item[0];
                Token name = tokens[i++];
                if (name.Kind != TokenKind.Variable) throw Parser.Syntax(name);
                if (tokens[i].Is("AS")) i++;
                if (tokens[i].Is("TABLE"))
                {
                    int close = translator.Match(i + 1);
                    CreateTable(translator, "temp." + Translator.QuoteName(name.Text), name.Text, i + 1, close, true);
                    tableVariables.Add(name.Text);
                    continue;
                }
                int equals = i;
                while (equals < item[1] && !tokens[equals].IsSymbol("=")) equals++;
                Variable variable = new Variable { Type = translator.TypeText(i, equals) };
                variables[name.Text] = variable;
                if (equals < item[1])
                {
                    SetVariable(name.Text, Evaluate(tokens, equals + 1, item[1]));
                }
            }
        }

        /// <summary>
        /// These options are accepted here and have no effect. SET XACT_ABORT ON does not roll back
        /// the transaction when a statement fails, and SET IMPLICIT_TRANSACTIONS ON opens no
        /// transaction. On SQL Server, both change how the session's transactions behave.
        /// </summary>
        static readonly HashSet<string> Options = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ANSI_WARNINGS", "ANSI_NULLS", "ANSI_PADDING", "ANSI_NULL_DFLT_ON", "QUOTED_IDENTIFIER", "ARITHABORT", "CONCAT_NULL_YIELDS_NULL",
            "NUMERIC_ROUNDABORT", "XACT_ABORT", "IMPLICIT_TRANSACTIONS", "CURSOR_CLOSE_ON_COMMIT", "ANSI_DEFAULTS", "TEXTSIZE", "LOCK_TIMEOUT",
            "DEADLOCK_PRIORITY", "LANGUAGE", "TRANSACTION"
        };

        void Set(List<Token> tokens)
        {
            Token target = tokens[1];
            if (target.Kind == TokenKind.Variable)
            {
                if (tokens.Count < 4 || tokens[2].Kind != TokenKind.Symbol || !tokens[2].Text.EndsWith("="))
                {
                    throw Parser.Syntax(tokens.Count > 2 ? tokens[2] : target);
                }
                object value = Evaluate(tokens, 3, tokens.Count);
                if (tokens[2].Text.Length == 2)
                {
                    value = SqlFunctions.Add(GetVariable(target.Text), value, tokens[2].Text == "-=" ? -1 : 1);
                }
                SetVariable(target.Text, value);
                return;
            }
            bool on = tokens.Last().Is("ON");
            if (target.Is("NOCOUNT"))
            {
                noCount = on;
            }
            else if (target.Is("FMTONLY"))
            {
                FmtOnly = on;
            }
            else if (target.Is("NO_BROWSETABLE"))
            {
                NoBrowseTable = on;
            }
            else if (target.Is("ROWCOUNT"))
            {
                // The limit set here cuts only the rows a SELECT returns, as read in Read. On SQL
                // Server, SET ROWCOUNT also stops UPDATE, DELETE and INSERT after that many rows.
                rowLimit = Convert.ToInt64(Evaluate(tokens, 2, tokens.Count));
            }
            else if (target.Is("IDENTITY_INSERT"))
            {
                // Explicit values go into identity columns whether or not this is on (see CreateTable's trigger).
            }
            else if (!Options.Contains(target.Text))
            {
                throw Parser.Syntax(target);
            }
        }
    }
}
