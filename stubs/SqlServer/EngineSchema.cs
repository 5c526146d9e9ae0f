// SQL Server stand-in: CREATE / DROP of databases, tables and procedures, ALTER DATABASE; logins, users, roles
// and GRANT, kept in master (logins, server roles) and in each database (users, role members, rights); EXEC.
// CREATE FUNCTION keeps an inline table-valued function's text; the FROM that calls it runs its query.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public partial class Session
    {
        static readonly HashSet<string> TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "char", "varchar", "nchar", "nvarchar", "text", "ntext", "sysname", "uniqueidentifier", "xml"
        };

        /// <summary>The index after the (possibly dotted) name that starts at from.</summary>
        static int NameEnd(List<Token> tokens, int from)
        {
            int i = from + 1;
            while (i < tokens.Count && tokens[i].IsSymbol("."))
            {
                i++;
                if (i < tokens.Count && tokens[i].IsName) i++;
            }
            return i;
        }

        void Create(List<Token> tokens)
        {
            Translator translator = new Translator(this, tokens);
            int i = 1;
            Token what = tokens[i];
            switch (what.Text.ToUpperInvariant())
            {
                case "TABLE":
                    {
                        int end = NameEnd(tokens, i + 1);
                        string name = tokens[end - 1].Text;
                        if (!tokens[end].IsSymbol("(")) throw Parser.Syntax(tokens[end]);
                        bool temp = name.StartsWith("#");
                        string qualified = temp ? "temp." + Translator.QuoteName(name) : translator.Range(i + 1, end);
                        CreateTable(translator, qualified, name, end, translator.Match(end), temp);
                        return;
                    }
                case "VIEW":
                    {
                        int end = NameEnd(tokens, i + 1);
                        int asAt = translator.Find(end, tokens.Count, "AS");
                        // Only the last part of the view's name is kept, and any column list or
                        // option between the name and AS is skipped. SQL Server keeps the schema
                        // and names the view's columns from such a list.
                        Engine.Run(connection, "CREATE VIEW " + Translator.QuoteName(tokens[end - 1].Text) + " AS " + translator.Range(asAt + 1, tokens.Count));
                        return;
                    }
                case "PROCEDURE": case "PROC": case "FUNCTION":
                    {
                        int end = NameEnd(tokens, i + 1);
                        string name = tokens[end - 1].Text;
                        // a function is an inline table-valued one: (@parameters) RETURNS TABLE AS RETURN (SELECT ...)
                        string table = what.Is("FUNCTION") ? "sqlsrv_functions" : "sqlsrv_procs";
                        // Scalar and multi-statement table-valued functions, which SQL Server also
                        // accepts, fail this check with a syntax error.
                        if (what.Is("FUNCTION") && !(tokens[end].IsSymbol("(") && tokens[translator.Match(end) + 2].Is("TABLE"))) throw Parser.Syntax(tokens[end]);
                        // Procedures and functions are checked only against their own table, so a
                        // table or view of the same name does not stop the create. In SQL Server
                        // they share one namespace and clash with error 2714.
                        if (Scalar("SELECT 1 FROM " + table + " WHERE name = @p0", name) != null)
                        {
                            throw new SqlServerError(2714, "There is already an object named '" + name + "' in the database.");
                        }
                        Engine.Run(connection, "INSERT INTO " + table + " VALUES (@p0, @p1)", name, Source(tokens, end));
                        return;
                    }
                case "DATABASE":
                    {
                        string name = tokens[i + 1].Text;
                        if (engine.DatabaseName(name) != null)
                        {
                            throw new SqlServerError(1801, "Database '" + name + "' already exists. Choose a different database name.");
                        }
                        // Everything after the database name, such as file specifications or
                        // COLLATE, is ignored here, whereas SQL Server applies those options.
                        File.Delete(engine.FileOf(name));
                        Engine.Open(engine.FileOf(name)).Dispose();
                        Engine.Run(connection, "INSERT INTO " + MasterTable("sysdatabases") + " SELECT @p0, max(dbid) + 1, tsql_getdate(), @p1 FROM " + MasterTable("sysdatabases"),
                            name, name + ".sqlite");
                        return;
                    }
                case "LOGIN":
                    {
                        string name = tokens[i + 1].Text;
                        if (LoginExists(name))
                        {
                            throw new SqlServerError(15025, "The server principal '" + name + "' already exists.");
                        }
                        bool windows = i + 2 < tokens.Count && tokens[i + 2].Is("FROM");
                        string password = Option(translator, i + 2, "PASSWORD") as string;
                        string defaultDatabase = Option(translator, i + 2, "DEFAULT_DATABASE") as string ?? "master";
                        if (!windows && password == null) throw Parser.Syntax(tokens.Last());
                        Engine.Run(connection, "INSERT INTO " + MasterTable("syslogins") + " VALUES (@p0, @p1, @p2, @p3, tsql_getdate())", name, password, windows ? 1L : 0L, defaultDatabase);
                        return;
                    }
                case "USER":
                    {
                        string name = tokens[i + 1].Text;
                        // Only the user name is checked. SQL Server also refuses a login that
                        // already has a user in the database, which here happens only in
                        // sp_grantdbaccess.
                        if (Scalar("SELECT 1 FROM sqlsrv_users WHERE name = @p0", name) != null)
                        {
                            throw new SqlServerError(15023, "User, group, or role '" + name + "' already exists in the current database.");
                        }
                        int forAt = translator.Find(i + 2, tokens.Count, "LOGIN");
                        string login = forAt + 1 < tokens.Count ? tokens[forAt + 1].Text : name;
                        RequireLogin(login);
                        Engine.Run(connection, "INSERT INTO sqlsrv_users VALUES (@p0, @p1)", name, login);
                        return;
                    }
            }
            throw Parser.Syntax(what);
        }

        /// <summary>The value of NAME = value in a WITH list (PASSWORD = N'..', DEFAULT_DATABASE = [db]).</summary>
        static object Option(Translator translator, int from, string name)
        {
            List<Token> tokens = translator.Tokens;
            for (int i = from; i + 2 < tokens.Count; i++)
            {
                if (tokens[i].Is(name) && tokens[i + 1].IsSymbol("="))
                {
                    return tokens[i + 2].Kind == TokenKind.Word ? tokens[i + 2].Text : translator.Constant(i + 2, i + 3);
                }
            }
            return null;
        }

        /// <summary>The batch's text from the token at from to its end, rebuilt from the tokens.</summary>
        static string Source(List<Token> tokens, int from)
        {
            StringBuilder text = new StringBuilder();
            for (int i = from; i < tokens.Count; i++)
            {
                Token k = tokens[i];
                text.Append(' ');
                switch (k.Kind)
                {
                    case TokenKind.String: text.Append(k.Unicode ? "N" : "").Append(Translator.Quote(k.Text)); break;
                    case TokenKind.Quoted: text.Append('[').Append(k.Text.Replace("]", "]]")).Append(']'); break;
                    case TokenKind.Binary: text.Append("0x").Append(k.Text); break;
                    default: text.Append(k.Text); break;
                }
            }
            return text.ToString();
        }

        /// <summary>CREATE TABLE's column list [open, close] in SQLite's terms. The T-SQL type stays the declared
        /// type (the result sets' column types come from it); an identity column is declared "type identity" and
        /// numbered by a trigger from sqlsrv_identity; text columns compare without case as SQL Server's do.</summary>
        void CreateTable(Translator translator, string qualified, string name, int open, int close, bool temp)
        {
            List<Token> tokens = translator.Tokens;
            List<string> definitions = new List<string>();
            string identity = null;
            long seed = 1, increment = 1;
            foreach (int[] part in translator.Split(open + 1, close))
            {
                int i = part[0], end = part[1];
                StringBuilder sql = new StringBuilder();
                if (tokens[i].Is("CONSTRAINT"))
                {
                    i += 2;
                }
                if (tokens[i].Is("PRIMARY") || tokens[i].Is("UNIQUE"))
                {
                    int columns = i;
                    while (!tokens[columns].IsSymbol("(")) columns++;
                    int shut = translator.Match(columns);
                    definitions.Add((tokens[i].Is("PRIMARY") ? "PRIMARY KEY (" : "UNIQUE (")
                        + string.Join(", ", translator.Split(columns + 1, shut).Select(c => Translator.QuoteName(tokens[c[0]].Text))) + ")");
                    continue;
                }
                if (tokens[i].Is("FOREIGN"))
                {
                    // Table-level foreign keys are dropped, like column REFERENCES below, so no
                    // foreign key is enforced here as SQL Server would enforce it.
                    continue;
                }
                if (tokens[i].Is("CHECK"))
                {
                    definitions.Add("CHECK " + translator.Range(i + 1, end));
                    continue;
                }
                string column = tokens[i].Text;
                int typeEnd = i + 2;
                if (typeEnd < end && tokens[typeEnd].IsSymbol("(")) typeEnd = translator.Match(typeEnd) + 1;
                string type = translator.TypeText(i + 1, typeEnd).Replace("(max)", "(-1)");
                bool notNull = false, isIdentity = false;
                StringBuilder rest = new StringBuilder();
                for (int j = typeEnd; j < end; j++)
                {
                    Token k = tokens[j];
                    if (k.Is("IDENTITY"))
                    {
                        isIdentity = true;
                        if (j + 1 < end && tokens[j + 1].IsSymbol("("))
                        {
                            int shut = translator.Match(j + 1);
                            List<int[]> args = translator.Split(j + 2, shut);
                            seed = Convert.ToInt64(translator.Constant(args[0][0], args[0][1]));
                            increment = args.Count > 1 ? Convert.ToInt64(translator.Constant(args[1][0], args[1][1])) : 1;
                            j = shut;
                        }
                    }
                    else if (k.Is("NOT") && j + 1 < end && tokens[j + 1].Is("NULL")) { notNull = true; j++; }
                    else if (k.Is("NOT") && j + 1 < end && tokens[j + 1].Is("FOR")) j += 2;
                    else if (k.Is("NULL") || k.Is("ROWGUIDCOL") || k.Is("CLUSTERED") || k.Is("NONCLUSTERED") || k.Is("SPARSE")) { }
                    else if (k.Is("CONSTRAINT")) j++;
                    else if (k.Is("COLLATE")) j++;
                    else if (k.Is("PRIMARY")) { rest.Append(" PRIMARY KEY"); j++; }
                    else if (k.Is("UNIQUE")) rest.Append(" UNIQUE");
                    else if (k.Is("DEFAULT"))
                    {
                        int stop = j + 2;
                        if (tokens[j + 1].IsSymbol("(")) stop = translator.Match(j + 1) + 1;
                        else if (stop < end && tokens[stop].IsSymbol("(")) stop = translator.Match(stop) + 1;
                        rest.Append(" DEFAULT (" + translator.Range(j + 1, stop) + ")");
                        j = stop - 1;
                    }
                    else if (k.Is("REFERENCES"))
                    {
                        j = NameEnd(tokens, j + 1) - 1;
                        if (j + 1 < end && tokens[j + 1].IsSymbol("(")) j = translator.Match(j + 1);
                        while (j + 2 < end && tokens[j + 1].Is("ON")) j += tokens[j + 3].Is("NO") || tokens[j + 3].Is("SET") ? 4 : 3;
                    }
                    else if (k.Is("CHECK"))
                    {
                        int shut = translator.Match(j + 1);
                        rest.Append(" CHECK " + translator.Range(j + 1, shut + 1));
                        j = shut;
                    }
                    else throw Parser.Syntax(k);
                }
                if (isIdentity)
                {
                    identity = column;
                    type += " identity";
                }
                sql.Append(Translator.QuoteName(column)).Append(' ').Append(type);
                // Every text column compares without case, and any COLLATE clause on the column
                // was skipped above. In SQL Server the declared or default collation decides, and
                // it may be case-sensitive.
                if (TextTypes.Contains(type.Split('(')[0])) sql.Append(" COLLATE NOCASE");
                if (notNull && !isIdentity) sql.Append(" NOT NULL");
                sql.Append(rest);
                definitions.Add(sql.ToString());
            }
            Engine.Run(connection, "CREATE TABLE " + qualified + " (" + string.Join(", ", definitions) + ")");
            if (identity != null)
            {
                string schema = temp ? "temp." : "main.";
                Engine.Run(connection, "INSERT OR REPLACE INTO " + schema + "sqlsrv_identity VALUES (@p0, @p1, @p2)", name, seed - increment, increment);
                string column = Translator.QuoteName(identity);
                Engine.Run(connection, "CREATE " + (temp ? "TEMP " : "") + "TRIGGER " + Translator.QuoteName("identity$" + name) + " AFTER INSERT ON " + qualified
                    + " BEGIN UPDATE sqlsrv_identity SET last = CASE WHEN NEW." + column + " IS NULL THEN last + increment ELSE max(last, NEW." + column + ") END WHERE tbl = "
                    + Translator.Quote(name) + "; UPDATE " + Translator.QuoteName(name) + " SET " + column + " = (SELECT last FROM sqlsrv_identity WHERE tbl = "
                    + Translator.Quote(name) + ") WHERE rowid = NEW.rowid AND NEW." + column + " IS NULL; END");
            }
        }

        void Drop(List<Token> tokens)
        {
            Translator translator = new Translator(this, tokens);
            Token what = tokens[1];
            int i = 2;
            bool ifExists = tokens.Count > 3 && tokens[2].Is("IF") && tokens[3].Is("EXISTS");
            if (ifExists) i = 4;
            foreach (int[] item in translator.Split(i, tokens.Count))
            {
                string name = tokens[item[1] - 1].Text;
                switch (what.Text.ToUpperInvariant())
                {
                    case "TABLE":
                        {
                            string schema = name.StartsWith("#") ? "temp." : "main.";
                            if (Scalar("SELECT 1 FROM " + schema + "sqlite_master WHERE type = 'table' AND name = @p0", name) == null)
                            {
                                if (ifExists) continue;
                                throw new SqlServerError(3701, "Cannot drop the table '" + name + "', because it does not exist or you do not have permission.");
                            }
                            Engine.Run(connection, "DROP TABLE " + schema + Translator.QuoteName(name));
                            Engine.Run(connection, "DELETE FROM " + schema + "sqlsrv_identity WHERE tbl = @p0", name);
                            break;
                        }
                    case "PROCEDURE": case "PROC":
                        if (Engine.Run(connection, "DELETE FROM sqlsrv_procs WHERE name = @p0", name) == 0 && !ifExists)
                        {
                            throw new SqlServerError(3701, "Cannot drop the procedure '" + name + "', because it does not exist or you do not have permission.");
                        }
                        break;
                    case "DATABASE":
                        {
                            string found = engine.DatabaseName(tokens[item[0]].Text);
                            if (found == null)
                            {
                                if (ifExists) continue;
                                throw new SqlServerError(3701, "Cannot drop the database '" + tokens[item[0]].Text + "', because it does not exist or you do not have permission.");
                            }
                            // master is refused with the in-use error, whereas SQL Server refuses
                            // it as a system database with a different message.
                            if (found.Equals(database, StringComparison.OrdinalIgnoreCase) || found.Equals("master", StringComparison.OrdinalIgnoreCase))
                            {
                                throw new SqlServerError(3702, "Cannot drop database \"" + found + "\" because it is currently in use.");
                            }
                            Engine.Run(connection, "DELETE FROM " + MasterTable("sysdatabases") + " WHERE name = @p0", found);
                            foreach (string suffix in new[] { "", "-wal", "-shm" }) File.Delete(engine.FileOf(found) + suffix);
                            break;
                        }
                    // DROP VIEW, FUNCTION, LOGIN and USER, all valid in SQL Server, end up here as
                    // syntax errors.
                    default:
                        throw Parser.Syntax(what);
                }
            }
        }

        /// <summary>ALTER DATABASE name SET ...: its options change nothing here.</summary>
        void Alter(List<Token> tokens)
        {
            // Only ALTER DATABASE ... SET passes. ALTER TABLE, PROCEDURE, LOGIN or ROLE, which SQL
            // Server supports, give a syntax error.
            if (!tokens[1].Is("DATABASE") || tokens.Count < 4 || !tokens[3].Is("SET"))
            {
                throw Parser.Syntax(tokens.Count > 3 ? tokens[3] : tokens[1]);
            }
            if (engine.DatabaseName(tokens[2].Text) == null)
            {
                throw new SqlServerError(5011, "User does not have permission to alter database '" + tokens[2].Text + "', the database does not exist, or the database is not in a state that allows access checks.", 14);
            }
        }

        /// <summary>GRANT rights [ON object] TO principal, ...: recorded for fn_my_permissions.</summary>
        void Grant(List<Token> tokens)
        {
            Translator translator = new Translator(this, tokens);
            int to = translator.Find(1, tokens.Count, "TO");
            int on = translator.Find(1, to, "ON");
            string target = "";
            if (on < to)
            {
                int start = on + 1;
                if (start + 2 < to && tokens[start + 1].IsSymbol(":")) start += 3;
                target = string.Join(".", tokens.Skip(start).Take(to - start).Where(t => t.IsName).Select(t => t.Text));
            }
            List<string> rights = translator.Split(1, on).Select(r => string.Join(" ", tokens.Skip(r[0]).Take(r[1] - r[0]).Select(t => t.Text.ToUpperInvariant()))).ToList();
            foreach (int[] principal in translator.Split(to + 1, translator.Find(to + 1, tokens.Count, "WITH", "AS")))
            {
                string name = tokens[principal[0]].Text;
                if (!name.Equals("public", StringComparison.OrdinalIgnoreCase) && Scalar("SELECT 1 FROM sqlsrv_users WHERE name = @p0", name) == null)
                {
                    throw new SqlServerError(15151, "Cannot find the user '" + name + "', because it does not exist or you do not have permission.");
                }
                foreach (string right in rights)
                {
                    Engine.Run(connection, "INSERT OR IGNORE INTO sqlsrv_permissions VALUES (@p0, @p1, @p2)", right, target, name);
                }
            }
        }

        static readonly string[] DatabasePermissions =
        {
            "CONNECT", "SELECT", "INSERT", "UPDATE", "DELETE", "EXECUTE", "REFERENCES", "CREATE TABLE", "CREATE VIEW", "CREATE PROCEDURE",
            "CREATE FUNCTION", "CREATE SCHEMA", "CREATE ROLE", "ALTER", "ALTER ANY USER", "ALTER ANY ROLE", "ALTER ANY SCHEMA", "BACKUP DATABASE",
            "CHECKPOINT", "SHOWPLAN", "VIEW DEFINITION", "VIEW DATABASE STATE", "TAKE OWNERSHIP", "CONTROL"
        };

        /// <summary>fn_my_permissions: the session user's permissions on a database (kind DATABASE, securable null
        /// or the object's name) or on the server (kind SERVER), from the roles and GRANTs recorded.</summary>
        internal List<string> MyPermissions(string securable, string kind)
        {
            List<string> permissions = new List<string>();
            if (string.Equals(kind, "SERVER", StringComparison.OrdinalIgnoreCase))
            {
                permissions.Add("CONNECT SQL");
                if (IsSysAdmin) permissions.AddRange(new[] { "CREATE ANY DATABASE", "ALTER ANY LOGIN", "VIEW SERVER STATE", "CONTROL SERVER" });
                return permissions;
            }
            bool sysAdmin = IsSysAdmin;
            string user = sysAdmin ? "dbo" : LoginUser;
            // Sysadmins and db_owner members get the fixed DatabasePermissions list whatever the
            // securable. That list is a subset of the names SQL Server's fn_my_permissions
            // returns.
            if (sysAdmin || InRole("db_owner", user))
            {
                return DatabasePermissions.ToList();
            }
            if (Scalar("SELECT 1 FROM sqlsrv_users WHERE name = @p0", user) == null)
            {
                return permissions;
            }
            permissions.Add("CONNECT");
            // The deny roles take nothing away here: a user in both db_datareader and
            // db_denydatareader still gets SELECT, where SQL Server's deny would win.
            if (InRole("db_datareader", user)) permissions.Add("SELECT");
            if (InRole("db_datawriter", user)) permissions.AddRange(new[] { "INSERT", "UPDATE", "DELETE" });
            if (InRole("db_ddladmin", user)) permissions.AddRange(new[] { "CREATE TABLE", "CREATE VIEW", "CREATE PROCEDURE", "ALTER" });
            using (SqliteCommand command = Engine.Command(connection, "SELECT permission FROM sqlsrv_permissions WHERE object = @p0 AND grantee IN (@p1, 'public')"
                + " UNION ALL SELECT p.permission FROM sqlsrv_permissions p, sqlsrv_role_members m WHERE p.object = @p0 AND p.grantee = m.role AND m.member = @p1",
                new object[] { securable ?? "", user }))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    permissions.Add(reader.GetString(0));
                }
            }
            return permissions.Distinct().ToList();
        }

        static readonly string[] FixedRoles = { "db_owner", "db_datareader", "db_datawriter", "db_ddladmin", "db_securityadmin", "db_accessadmin", "db_backupoperator", "db_denydatareader", "db_denydatawriter" };

        void AddRoleMember(string role, string member)
        {
            // Only fixed database roles exist here, so a role that SQL Server would let users make
            // with CREATE ROLE is reported as missing.
            if (!FixedRoles.Contains(role, StringComparer.OrdinalIgnoreCase))
            {
                throw new SqlServerError(15151, "Cannot alter the role '" + role + "', because it does not exist or you do not have permission.");
            }
            if (Scalar("SELECT 1 FROM sqlsrv_users WHERE name = @p0", member) == null)
            {
                throw new SqlServerError(15410, "User or role '" + member + "' does not exist in this database.", 11);
            }
            Engine.Run(connection, "INSERT OR IGNORE INTO sqlsrv_role_members VALUES (@p0, @p1)", role, member);
        }

        bool LoginExists(string login)
        {
            return Scalar("SELECT 1 FROM " + MasterTable("syslogins") + " WHERE name = @p0", login) != null;
        }

        void RequireLogin(string login)
        {
            if (!LoginExists(login))
            {
                throw new SqlServerError(15007, "'" + login + "' is not a valid login or you do not have permission.");
            }
        }

        void AddServerRoleMember(string login, string role)
        {
            if (!Engine.ServerRoles.Contains(role, StringComparer.OrdinalIgnoreCase))
            {
                throw new SqlServerError(15402, "'" + role + "' is not a fixed server role.");
            }
            RequireLogin(login);
            Engine.Run(connection, "INSERT OR IGNORE INTO " + MasterTable("sqlsrv_server_role_members") + " VALUES (@p0, @p1)", role.ToLowerInvariant(), login);
        }

        // ---- EXEC and procedures ----------------------------------------------------------------------------

        /// <summary>EXEC [@status =] name [[@p =] value [OUTPUT]], ... or EXEC (string).</summary>
        void Exec(List<Token> tokens)
        {
            Translator translator = new Translator(this, tokens);
            int i = 1;
            string status = null;
            if (tokens[i].Kind == TokenKind.Variable && tokens[i + 1].IsSymbol("="))
            {
                status = tokens[i].Text;
                i += 2;
            }
            int end = NameEnd(tokens, i);
            string name = tokens[end - 1].Text;
            List<Parameter> arguments = new List<Parameter>();
            Dictionary<Parameter, string> outputs = new Dictionary<Parameter, string>();
            foreach (int[] item in translator.Split(end, tokens.Count))
            {
                int a = item[0], b = item[1];
                Parameter parameter = new Parameter();
                if (b - a >= 3 && tokens[a].Kind == TokenKind.Variable && tokens[a + 1].IsSymbol("="))
                {
                    parameter.Name = tokens[a].Text;
                    a += 2;
                }
                if (tokens[b - 1].Is("OUTPUT") || tokens[b - 1].Is("OUT"))
                {
                    parameter.IsOutput = true;
                    b--;
                    outputs[parameter] = tokens[a].Text;
                }
                // A DEFAULT argument is dropped from the list, so later unnamed arguments shift
                // left. For example, EXEC p 1, DEFAULT, 3 gives the second parameter 3 and leaves
                // the third with no value, where SQL Server keeps each argument at its position.
                if (b - a == 1 && tokens[a].Is("DEFAULT"))
                {
                    continue;
                }
                parameter.Value = b - a == 1 && tokens[a].Kind == TokenKind.Word && !tokens[a].Is("NULL") ? tokens[a].Text : Evaluate(tokens, a, b);
                arguments.Add(parameter);
            }
            int code = CallProcedure(name, arguments);
            foreach (KeyValuePair<Parameter, string> output in outputs)
            {
                SetVariable(output.Value, ToStorage(output.Key.Value));
            }
            if (status != null)
            {
                SetVariable(status, (long)code);
            }
        }

        /// <summary>The argument given by name, else the unnamed one at its position.</summary>
        static Parameter FindArgument(IList<Parameter> arguments, int index, string name)
        {
            return arguments.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? (index < arguments.Count && string.IsNullOrEmpty(arguments[index].Name) ? arguments[index] : null);
        }

        static string Argument(IList<Parameter> arguments, int index, string name)
        {
            Parameter parameter = FindArgument(arguments, index, name);
            return parameter == null || parameter.Value == null ? null : Convert.ToString(parameter.Value);
        }

        int CallProcedure(string name, IList<Parameter> arguments)
        {
            switch (name.ToLowerInvariant())
            {
                case "sp_grantlogin":
                    {
                        string login = Argument(arguments, 0, "@loginame");
                        if (LoginExists(login))
                        {
                            throw new SqlServerError(15025, "The server principal '" + login + "' already exists.");
                        }
                        Engine.Run(connection, "INSERT INTO " + MasterTable("syslogins") + " VALUES (@p0, NULL, 1, 'master', tsql_getdate())", login);
                        return 0;
                    }
                case "sp_grantdbaccess":
                    {
                        string login = Argument(arguments, 0, "@loginame");
                        string user = Argument(arguments, 1, "@name_in_db") ?? login;
                        RequireLogin(login);
                        if (Scalar("SELECT 1 FROM sqlsrv_users WHERE name = @p0 OR login = @p1", user, login) != null)
                        {
                            throw new SqlServerError(15023, "User, group, or role '" + user + "' already exists in the current database.");
                        }
                        Engine.Run(connection, "INSERT INTO sqlsrv_users VALUES (@p0, @p1)", user, login);
                        return 0;
                    }
                case "sp_addrolemember":
                    AddRoleMember(Argument(arguments, 0, "@rolename"), Argument(arguments, 1, "@membername"));
                    return 0;
                case "sp_addsrvrolemember":
                    AddServerRoleMember(Argument(arguments, 0, "@loginame"), Argument(arguments, 1, "@rolename"));
                    return 0;
            }
            string text = (string)Scalar("SELECT text FROM sqlsrv_procs WHERE name = @p0", name);
            if (text == null)
            {
                throw new SqlServerError(2812, "Could not find stored procedure '" + name + "'.");
            }
            return RunProcedure(name, Lexer.Tokenize(text), arguments);
        }

        /// <summary>Runs a stored procedure: its parameter list, then AS and the body.</summary>
        int RunProcedure(string name, List<Token> tokens, IList<Parameter> arguments)
        {
            Translator translator = new Translator(this, tokens);
            int asAt = translator.Find(0, tokens.Count, "AS");
            while (asAt > 0 && asAt < tokens.Count && tokens[asAt - 1].Kind == TokenKind.Variable) asAt = translator.Find(asAt + 1, tokens.Count, "AS");
            int from = 0, to = asAt;
            if (to > from && tokens[from].IsSymbol("(")) { from++; to = translator.Match(0); }
            int with = translator.Find(from, to, "WITH");
            if (with < to) to = with;
            Dictionary<string, Variable> saved = variables;
            HashSet<string> savedTables = tableVariables;
            Dictionary<string, Variable> scope = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
            List<KeyValuePair<Parameter, string>> outputs = new List<KeyValuePair<Parameter, string>>();
            int index = 0;
            // Arguments that match no declared parameter, by name or by position, are ignored
            // here. SQL Server rejects them either as too many arguments or as not being a
            // parameter.
            foreach (int[] item in translator.Split(from, to))
            {
                string parameterName = tokens[item[0]].Text;
                int typeStart = item[0] + 1 + (tokens[item[0] + 1].Is("AS") ? 1 : 0);
                int typeEnd = typeStart + 1;
                if (typeEnd < item[1] && tokens[typeEnd].IsSymbol("(")) typeEnd = translator.Match(typeEnd) + 1;
                Variable variable = new Variable { Type = translator.TypeText(typeStart, typeEnd) };
                Parameter argument = FindArgument(arguments, index, parameterName);
                int equals = translator.Find(typeEnd, item[1], "OUTPUT", "OUT");
                int defaultAt = typeEnd < item[1] && tokens[typeEnd].IsSymbol("=") ? typeEnd + 1 : -1;
                if (argument != null)
                {
                    variable.Value = argument.Value == null ? null : SqlFunctions.Convert_(variable.Type, ToStorage(argument.Value), null);
                    if (equals < item[1])
                    {
                        outputs.Add(new KeyValuePair<Parameter, string>(argument, parameterName));
                    }
                }
                else if (defaultAt > 0)
                {
                    variable.Value = translator.Constant(defaultAt, defaultAt + 1);
                }
                else
                {
                    throw new SqlServerError(201, "Procedure or function '" + name + "' expects parameter '" + parameterName + "', which was not supplied.");
                }
                scope[parameterName] = variable;
                index++;
            }
            variables = scope;
            tableVariables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            returnStatus = 0;
            bool savedNoCount = noCount;
            try
            {
                RunList(new Parser(tokens.GetRange(asAt + 1, tokens.Count - asAt - 1)).ParseBatch());
                foreach (KeyValuePair<Parameter, string> output in outputs)
                {
                    output.Key.Value = FromStorage(scope[output.Value].Type, scope[output.Value].Value);
                }
                return returnStatus ?? 0;
            }
            finally
            {
                DropTableVariables();
                variables = saved;
                tableVariables = savedTables;
                noCount = savedNoCount;
            }
        }
    }
}
