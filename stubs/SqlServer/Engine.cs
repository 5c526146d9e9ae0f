// SQL Server stand-in: the engine behind the TDS front end. Each database is one SQLite file in the data folder
// (Mono.Data.Sqlite over the system's libsqlite3); master.sqlite keeps the databases, the logins and their server
// roles. T-SQL is parsed and run by Session (EngineSession.cs), turned into SQLite's SQL by EngineTranslate.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public partial class Engine
    {
        internal static readonly string[] ServerRoles = { "sysadmin", "serveradmin", "securityadmin", "setupadmin", "processadmin", "diskadmin", "dbcreator", "bulkadmin", "public" };

        readonly string folder;
        readonly IDictionary<string, string> logins;
        /// <summary>The tables that open transactions have written, with the session of each.</summary>
        readonly Dictionary<string, Session> writers = new Dictionary<string, Session>();

        /// <summary>Opens (or starts) the data folder. The logins given on the command line are the server's
        /// administrators: they log in with their passwords and are members of sysadmin.</summary>
        public Engine(string dataFolder, IDictionary<string, string> logins)
        {
            folder = Path.GetFullPath(dataFolder);
            this.logins = new Dictionary<string, string>(logins, StringComparer.OrdinalIgnoreCase);
            Directory.CreateDirectory(folder);
            SqlFunctions.Register();
            using (SqliteConnection master = Open(FileOf("master")))
            {
                // Only master is registered here, while a SQL Server instance always also has
                // tempdb, model and msdb in sys.databases.
                Run(master, @"CREATE TABLE IF NOT EXISTS sysdatabases (name nvarchar(128) COLLATE NOCASE PRIMARY KEY, dbid int, crdate datetime, filename nvarchar(260));
                    CREATE VIEW IF NOT EXISTS ""sys.databases"" AS SELECT name, dbid AS database_id, crdate AS create_date FROM sysdatabases;
                    CREATE TABLE IF NOT EXISTS syslogins (name nvarchar(128) COLLATE NOCASE PRIMARY KEY, password nvarchar(128), isntname bit, dbname nvarchar(128), createdate datetime);
                    CREATE TABLE IF NOT EXISTS sqlsrv_server_role_members (role nvarchar(128) COLLATE NOCASE, member nvarchar(128) COLLATE NOCASE, PRIMARY KEY (role, member));
                    INSERT OR IGNORE INTO sysdatabases VALUES ('master', 1, tsql_getdate(), 'master.sqlite');");
                foreach (string login in this.logins.Keys)
                {
                    Run(master, "INSERT OR IGNORE INTO syslogins VALUES (@p0, NULL, 0, 'master', tsql_getdate()); INSERT OR IGNORE INTO sqlsrv_server_role_members VALUES ('sysadmin', @p0)", login);
                }
            }
        }

        /// <summary>Checks a SQL login against the command line's logins and those made by CREATE LOGIN, and opens
        /// the database (the login's default one when none is named).</summary>
        public Session Login(string login, string password, string database)
        {
            string known;
            bool ok = logins.TryGetValue(login ?? "", out known) ? known == password
                : password != null && password.Equals(MasterScalar("SELECT password FROM syslogins WHERE name = @p0 AND isntname = 0", login));
            if (!ok)
            {
                throw new SqlServerError(18456, "Login failed for user '" + login + "'.", 14);
            }
            Session session = new Session(this, (string)MasterScalar("SELECT name FROM syslogins WHERE name = @p0", login));
            try
            {
                session.Use(string.IsNullOrEmpty(database) ? (string)MasterScalar("SELECT dbname FROM syslogins WHERE name = @p0", login) ?? "master" : database);
            }
            catch (SqlServerError)
            {
                session.Dispose();
                throw new SqlServerError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.", 11);
            }
            return session;
        }

        internal string FileOf(string database)
        {
            return Path.Combine(folder, database + ".sqlite");
        }

        /// <summary>The database's name as it was created, or null when there is none.</summary>
        internal string DatabaseName(string name)
        {
            return (string)MasterScalar("SELECT name FROM sysdatabases WHERE name = @p0", name);
        }

        internal object MasterScalar(string sql, params object[] values)
        {
            using (SqliteConnection master = Open(FileOf("master")))
            {
                return Scalar(master, sql, values);
            }
        }

        /// <summary>Opens (or creates) a database file in write-ahead mode, where readers don't block the writer.
        /// Mono.Data.Sqlite sets the journal mode on each open, to its connection string's (rollback, when none).</summary>
        internal static SqliteConnection Open(string file)
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + file + ";Journal Mode=WAL");
            connection.Open();
            Run(connection, "PRAGMA busy_timeout = 30000");
            return connection;
        }

        /// <summary>Waits until no other session's open transaction has written the table (a key "`db_name`.`table`"),
        /// as SQL Server's locks hold what a transaction wrote until it ends; a session in a transaction then holds
        /// the table itself. Lock request time out (1222) after 30 s, the busy timeout of the files.</summary>
        internal void Lock(string table, Session session, bool hold)
        {
            lock (writers)
            {
                // The lock covers the whole table and is given up after 30 s. SQL Server takes row
                // or page locks unless it escalates them, and with its default LOCK_TIMEOUT of -1
                // it waits without limit.
                DateTime until = DateTime.UtcNow.AddSeconds(30);
                Session owner;
                while (writers.TryGetValue(table, out owner) && owner != session)
                {
                    TimeSpan left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(writers, left))
                    {
                        throw new SqlServerError(1222, "Lock request time out period exceeded.");
                    }
                }
                if (hold)
                {
                    writers[table] = session;
                }
            }
        }

        /// <summary>Frees the tables the session's transaction held.</summary>
        internal void Unlock(Session session)
        {
            lock (writers)
            {
                foreach (string table in writers.Where(w => w.Value == session).Select(w => w.Key).ToList())
                {
                    writers.Remove(table);
                }
                Monitor.PulseAll(writers);
            }
        }

        internal static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        internal static int Run(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = Command(connection, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        internal static object Scalar(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = Command(connection, sql, values))
            {
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }
    }

    /// <summary>The T-SQL functions SQLite lacks, registered as SQLite functions named tsql_*. Datetimes are kept as
    /// text "yyyy-MM-dd HH:mm:ss.fff" so that they sort and compare; numbers of days count from 1900-01-01.</summary>
    static class SqlFunctions
    {
        /// <summary>
        /// Milliseconds are kept exactly. SQL Server's datetime rounds them to steps of .000, .003
        /// and .007 seconds, so 12:00:00.001 reads back there as 12:00:00.000.
        /// </summary>
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly DateTime Zero = new DateTime(1900, 1, 1);
        static bool registered;

        internal static void Register()
        {
            if (registered)
            {
                return;
            }
            registered = true;
            foreach (Type type in typeof(SqlFunctions).GetNestedTypes(System.Reflection.BindingFlags.NonPublic))
            {
                SqliteFunction.RegisterFunction(type);
            }
        }

        internal static string Format(DateTime value)
        {
            return value.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>A datetime from a stored value: text, or a number of days since 1900-01-01; null if it is neither.</summary>
        internal static DateTime? ToDate(object value)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            if (value is long || value is double || value is int)
            {
                return Zero.AddDays(Convert.ToDouble(value));
            }
            DateTime date;
            string text = value as string;
            if (text != null && text.Length >= 8 && (char.IsDigit(text[0]) || char.IsLetter(text[0]))
                && (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                    // the unseparated form, as '20261206'
                    || DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)))
            {
                return date;
            }
            return null;
        }

        /// <summary>True for text in the stored datetime form.</summary>
        internal static bool IsDateText(object value)
        {
            string text = value as string;
            return text != null && text.Length == 23 && text[4] == '-' && text[7] == '-' && text[10] == ' ' && text[13] == ':' && text[19] == '.';
        }

        static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }

        static object Number(object value)
        {
            if (value is long || value is double)
            {
                return value;
            }
            if (value is byte[] || IsNull(value))
            {
                return null;
            }
            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            long whole;
            double real;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
            {
                return whole;
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
            {
                return real;
            }
            return null;
        }

        /// <summary>The T-SQL + : text with text joins, a datetime plus a number adds days, else numbers add.</summary>
        internal static object Add(object a, object b, int sign)
        {
            if (IsNull(a) || IsNull(b))
            {
                return null;
            }
            if (IsDateText(a) && !(b is string))
            {
                return Format(ToDate(a).Value.AddDays(sign * Convert.ToDouble(b)));
            }
            object x = Number(a), y = Number(b);
            // Unlike SQL Server, text that is not a number does not raise error 245 when mixed
            // with a number. With + it is joined as text ('a' + 1 gives "a1"), and with - the
            // result is null.
            if (sign > 0 && ((a is string && b is string) || x == null || y == null))
            {
                return Convert.ToString(a, CultureInfo.InvariantCulture) + Convert.ToString(b, CultureInfo.InvariantCulture);
            }
            if (x == null || y == null)
            {
                return null;
            }
            if (x is long && y is long)
            {
                return (long)x + sign * (long)y;
            }
            return Convert.ToDouble(x) + sign * Convert.ToDouble(y);
        }

        /// <summary>
        /// Results are returned as long with no range check. SQL Server's DATEDIFF returns int and
        /// raises an overflow error, for example for milliseconds over about 24.8 days.
        /// </summary>
        static long Diff(string part, DateTime a, DateTime b)
        {
            switch (Part(part))
            {
                case "year": return b.Year - a.Year;
                case "quarter": return (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3;
                case "month": return (b.Year - a.Year) * 12 + b.Month - a.Month;
                case "week": return (long)Math.Floor((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7);
                case "day": case "dayofyear": return (long)(b.Date - a.Date).TotalDays;
                case "hour": return (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)).TotalHours;
                case "minute": return (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)).TotalMinutes;
                case "second": return (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)).TotalSeconds;
                case "millisecond": return (long)(Trunc(b, TimeSpan.TicksPerMillisecond) - Trunc(a, TimeSpan.TicksPerMillisecond)).TotalMilliseconds;
            }
            throw new ArgumentException(part);
        }

        static DateTime Trunc(DateTime value, long ticks)
        {
            return new DateTime(value.Ticks - value.Ticks % ticks);
        }

        /// <summary>
        /// The microsecond and nanosecond parts, which SQL Server accepts, are not mapped and fall
        /// to the exception.
        /// </summary>
        internal static string Part(string part)
        {
            switch (part.ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "dy": case "y": case "dayofyear": return "dayofyear";
                case "dd": case "d": case "day": return "day";
                case "wk": case "ww": case "week": return "week";
                case "dw": case "w": case "weekday": return "weekday";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
            }
            throw new ArgumentException(part);
        }

        static DateTime AddPart(string part, double n, DateTime d)
        {
            switch (Part(part))
            {
                case "year": return d.AddYears((int)n);
                case "quarter": return d.AddMonths(3 * (int)n);
                case "month": return d.AddMonths((int)n);
                case "week": return d.AddDays(7 * (int)n);
                case "day": case "dayofyear": case "weekday": return d.AddDays((int)n);
                case "hour": return d.AddHours((int)n);
                case "minute": return d.AddMinutes((int)n);
                case "second": return d.AddSeconds((int)n);
                default: return d.AddMilliseconds((int)n);
            }
        }

        static long DatePart(string part, DateTime d)
        {
            switch (Part(part))
            {
                case "year": return d.Year;
                case "quarter": return (d.Month - 1) / 3 + 1;
                case "month": return d.Month;
                case "dayofyear": return d.DayOfYear;
                case "day": return d.Day;
                // Sunday is always the first day of the week, as under SQL Server's us_english
                // default of DATEFIRST 7. These two cases read no SET DATEFIRST setting, which in
                // SQL Server moves both.
                case "week": return (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1;
                case "weekday": return (int)d.DayOfWeek + 1;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                default: return d.Millisecond;
            }
        }

        /// <summary>CONVERT / CAST to a T-SQL type given as its text ("varchar(50)", "datetime" ...), with CONVERT's style
        /// for datetimes turned into text (120, 121, 101, 103, 112, 23).</summary>
        internal static object Convert_(string type, object value, long? style)
        {
            if (IsNull(value))
            {
                return null;
            }
            string name = type.Split('(')[0].Trim().ToLowerInvariant();
            int length = -1;
            if (type.Contains("(") && !type.Contains("max"))
            {
                int.TryParse(type.Split('(', ',', ')')[1].Trim(), out length);
            }
            switch (name)
            {
                case "datetime": case "smalldatetime": case "datetime2": case "date":
                    {
                        DateTime? date = ToDate(value);
                        if (date == null)
                        {
                            throw new SqlServerError(241, "Conversion failed when converting date and/or time from character string.");
                        }
                        return Format(name == "date" ? date.Value.Date : date.Value);
                    }
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname":
                    {
                        string text;
                        // A datetime with no style, or with a style not listed, comes out in the
                        // stored "yyyy-MM-dd HH:mm:ss.fff" form. SQL Server's default style 0
                        // gives the "mon dd yyyy hh:miAM" form instead.
                        if (IsDateText(value) && style != null)
                        {
                            DateTime date = ToDate(value).Value;
                            switch (style.Value)
                            {
                                case 101: text = date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture); break;
                                case 103: text = date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture); break;
                                case 112: text = date.ToString("yyyyMMdd", CultureInfo.InvariantCulture); break;
                                case 23: text = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); break;
                                case 120: case 20: text = date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); break;
                                default: text = Format(date); break;
                            }
                        }
                        else if (value is byte[])
                        {
                            text = System.Text.Encoding.Unicode.GetString((byte[])value);
                        }
                        else if (value is double)
                        {
                            text = ((double)value).ToString("0.############", CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            text = Convert.ToString(value, CultureInfo.InvariantCulture);
                        }
                        if (length < 0 && !type.Contains("(") && (name == "char" || name == "varchar" || name == "nchar" || name == "nvarchar"))
                        {
                            length = 30;
                        }
                        // char and nchar are cut to the length but never padded. SQL Server pads
                        // CAST('ab' AS char(5)) with spaces to five characters.
                        return length >= 0 && text.Length > length ? text.Substring(0, length) : text;
                    }
                case "int": case "bigint": case "smallint": case "tinyint": case "bit":
                    {
                        if (name == "bit" && value is string && (((string)value).Equals("true", StringComparison.OrdinalIgnoreCase) || ((string)value).Equals("false", StringComparison.OrdinalIgnoreCase)))
                        {
                            return ((string)value).Length == 4 ? 1L : 0L;
                        }
                        object number = IsDateText(value) ? (long)(ToDate(value).Value - Zero).TotalDays : Number(value);
                        if (number == null)
                        {
                            throw new SqlServerError(245, "Conversion failed when converting the value '" + value + "' to data type " + name + ".");
                        }
                        long whole = number is double ? (long)Math.Truncate((double)number) : (long)number;
                        // int, smallint and tinyint get no range check. SQL Server raises an
                        // arithmetic overflow, for example for CAST(300 AS tinyint).
                        return name == "bit" ? (whole != 0 ? 1L : 0L) : whole;
                    }
                case "float": case "real": case "decimal": case "numeric": case "money": case "smallmoney":
                    {
                        object number = Number(value);
                        if (number == null)
                        {
                            throw new SqlServerError(8114, "Error converting data type to " + name + ".");
                        }
                        double real = Convert.ToDouble(number);
                        int scale = name == "money" || name == "smallmoney" ? 4 : name == "float" || name == "real" ? -1 : 0;
                        string[] parts = type.Split('(', ',', ')');
                        if ((name == "decimal" || name == "numeric") && parts.Length > 2)
                        {
                            int.TryParse(parts[2].Trim(), out scale);
                        }
                        // Math.Round rounds halves to even, so 2.5 as decimal(18,0) gives 2 here,
                        // where SQL Server gives 3. The declared precision is not checked for
                        // overflow either.
                        return scale >= 0 ? Math.Round(real, scale) : real;
                    }
                case "uniqueidentifier":
                    {
                        Guid guid;
                        if (value is byte[] && ((byte[])value).Length == 16)
                        {
                            return new Guid((byte[])value).ToString().ToUpperInvariant();
                        }
                        if (!Guid.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out guid))
                        {
                            throw new SqlServerError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
                        }
                        return guid.ToString().ToUpperInvariant();
                    }
                case "varbinary": case "binary": case "image":
                    // Text always becomes UTF-16 bytes, so 'A' gives 0x41 0x00, where SQL Server
                    // gives 0x41 for varchar. A declared varbinary length is not applied.
                    return value is byte[] ? value : System.Text.Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                case "xml":
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            throw new SqlServerError(243, "Type " + type + " is not a defined system type.");
        }

        /// <summary>The first error a function met while SQLite ran a statement; Session raises it after the statement.</summary>
        [ThreadStatic] internal static SqlServerError PendingError;

        // SQLite calls these with long, double, string, byte[] or DBNull.
        abstract class Function : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                try
                {
                    object result = Call(args);
                    return result ?? DBNull.Value;
                }
                catch (SqlServerError e)
                {
                    PendingError = PendingError ?? e;
                    return DBNull.Value;
                }
                catch (Exception e)
                {
                    PendingError = PendingError ?? new SqlServerError(8116, "Argument data type is invalid for function: " + e.Message);
                    return DBNull.Value;
                }
            }

            protected abstract object Call(object[] args);
        }

        [SqliteFunction(Name = "tsql_getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        class GetDate : Function { protected override object Call(object[] a) { return Format(DateTime.Now); } }

        [SqliteFunction(Name = "tsql_getutcdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        class GetUtcDate : Function { protected override object Call(object[] a) { return Format(DateTime.UtcNow); } }

        [SqliteFunction(Name = "tsql_newid", Arguments = 0, FuncType = FunctionType.Scalar)]
        class NewId : Function { protected override object Call(object[] a) { return Guid.NewGuid().ToString().ToUpperInvariant(); } }

        [SqliteFunction(Name = "tsql_add", Arguments = 2, FuncType = FunctionType.Scalar)]
        class AddFunction : Function { protected override object Call(object[] a) { return Add(a[0], a[1], 1); } }

        [SqliteFunction(Name = "tsql_sub", Arguments = 2, FuncType = FunctionType.Scalar)]
        class SubFunction : Function { protected override object Call(object[] a) { return Add(a[0], a[1], -1); } }

        [SqliteFunction(Name = "tsql_len", Arguments = 1, FuncType = FunctionType.Scalar)]
        class Len : Function
        {
            protected override object Call(object[] a)
            {
                return IsNull(a[0]) ? null : (object)(long)Convert.ToString(a[0], CultureInfo.InvariantCulture).TrimEnd(' ').Length;
            }
        }

        [SqliteFunction(Name = "tsql_charindex", Arguments = -1, FuncType = FunctionType.Scalar)]
        class CharIndex : Function
        {
            protected override object Call(object[] a)
            {
                if (IsNull(a[0]) || IsNull(a[1]))
                {
                    return null;
                }
                string text = Convert.ToString(a[1], CultureInfo.InvariantCulture);
                int start = a.Length > 2 && !IsNull(a[2]) ? Math.Max(0, Convert.ToInt32(a[2]) - 1) : 0;
                return start > text.Length ? 0L : (long)(text.IndexOf(Convert.ToString(a[0], CultureInfo.InvariantCulture), start, StringComparison.OrdinalIgnoreCase) + 1);
            }
        }

        [SqliteFunction(Name = "tsql_right", Arguments = 2, FuncType = FunctionType.Scalar)]
        class Right : Function
        {
            protected override object Call(object[] a)
            {
                if (IsNull(a[0]) || IsNull(a[1]))
                {
                    return null;
                }
                string text = Convert.ToString(a[0], CultureInfo.InvariantCulture);
                // A negative length is clamped to 0 and gives an empty string. SQL Server raises
                // an invalid length parameter error.
                int n = Math.Max(0, Convert.ToInt32(a[1]));
                return n >= text.Length ? text : text.Substring(text.Length - n);
            }
        }

        [SqliteFunction(Name = "tsql_convert", Arguments = -1, FuncType = FunctionType.Scalar)]
        class ConvertFunction : Function
        {
            protected override object Call(object[] a)
            {
                return Convert_((string)a[0], a[1], a.Length > 2 && !IsNull(a[2]) ? Convert.ToInt64(a[2]) : (long?)null);
            }
        }

        [SqliteFunction(Name = "tsql_dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
        class DateAdd : Function
        {
            protected override object Call(object[] a)
            {
                DateTime? date = ToDate(a[2]);
                return IsNull(a[1]) || date == null ? null : Format(AddPart((string)a[0], Convert.ToDouble(Number(a[1])), date.Value));
            }
        }

        [SqliteFunction(Name = "tsql_datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        class DateDiff : Function
        {
            protected override object Call(object[] a)
            {
                DateTime? from = ToDate(a[1]), to = ToDate(a[2]);
                return from == null || to == null ? null : (object)Diff((string)a[0], from.Value, to.Value);
            }
        }

        [SqliteFunction(Name = "tsql_datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
        class DatePartFunction : Function
        {
            protected override object Call(object[] a)
            {
                DateTime? date = ToDate(a[1]);
                return date == null ? null : (object)DatePart((string)a[0], date.Value);
            }
        }
    }
}
