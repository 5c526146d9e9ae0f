// SQL Server stand-in: the types that the TDS front end (Tds*.cs) and the SQLite engine (Engine*.cs) hand each other.
using System;
using System.Collections.Generic;

namespace SqlServer
{
    /// <summary>An error as SQL Server raises it; the front end sends it as an ERROR token with this number.</summary>
    public class SqlServerError : Exception
    {
        public readonly int Number;
        public readonly byte Severity;
        public readonly byte State;

        public SqlServerError(int number, string message, byte severity = 16, byte state = 1) : base(message)
        {
            Number = number;
            Severity = severity;
            State = state;
        }
    }

    /// <summary>One column as SQL Server describes it. TypeName is the T-SQL type in lower case (int, bigint, smallint,
    /// tinyint, bit, uniqueidentifier, datetime, float, real, decimal, numeric, money, nvarchar, varchar, nchar, char,
    /// ntext, text, varbinary, image, xml); Length counts characters for the character types, bytes for varbinary,
    /// -1 for max. BaseTable / BaseColumn / IsKey describe where the column comes from (browse-mode key info).</summary>
    public class ColumnInfo
    {
        public string Name;
        public string TypeName;
        public int Length;
        public byte Precision;
        public byte Scale;
        public bool Nullable = true;
        public bool IsIdentity;
        public bool IsKey;
        public string BaseTable;
        public string BaseColumn;
    }

    /// <summary>Rows hold null, bool, byte, short, int, long, decimal, double, float, string, byte[], Guid or DateTime.</summary>
    public class ResultSet
    {
        public List<ColumnInfo> Columns = new List<ColumnInfo>();
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>A parameter of sp_executesql or of a procedure; Name starts with '@'. Output values come back in Value.</summary>
    public class Parameter
    {
        public string Name;
        public string TypeName;
        public int Length;
        public byte Precision;
        public byte Scale;
        public object Value;
        public bool IsOutput;
    }

    /// <summary>What one statement of a batch gave, in order: a result set, a rows-affected count, an error,
    /// a message, or a change of database. Browse: NO_BROWSETABLE was on when Rows were read (key info goes with them).</summary>
    public class StatementResult
    {
        public ResultSet Rows;
        public bool Browse;
        public int? RowCount;
        public SqlServerError Error;
        public string Message;
        public string NewDatabase;
    }

    /// <summary>What a batch or a procedure call gave.</summary>
    public class BatchResult
    {
        public List<StatementResult> Statements = new List<StatementResult>();
        public int? ReturnStatus;
    }
}
