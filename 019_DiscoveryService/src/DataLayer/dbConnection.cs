/*
 * Wraps one SqlConnection and runs text SQL against SQL Server through it: readers, DataTables,
 * single-value lookups, inserts, updates, deletes and SqlBulkCopy loads. Each method that runs SQL
 * first calls openConnection, which opens the shared connection only when it is closed or broken;
 * the connection then stays open between calls until closeConnection or Dispose. Parameters arrive
 * either as ready SqlParameter lists or as name/value dictionaries, which SetSQLParameters turns
 * into typed parameters. Errors raised while a command runs are logged through Log.Instance and
 * returned as null, 0 or DateTime.MinValue. In most methods, opening the connection and beginning
 * a transaction happen before the try block, so failures there still reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using DiscoveryService.Framework;
using DiscoveryService.Common;
using System.Diagnostics;

namespace DiscoveryService.DataLayer
{
    /// <summary>
    /// An instance owns its connection for its whole life and is meant to be used in a using block.
    /// After Dispose the connection field is null, so methods that touch it throw
    /// NullReferenceException.
    /// </summary>
    public class dbConnection : IDisposable
    {
        /// <summary>
        /// The single connection every method shares. It is created unopened in the constructor,
        /// opened on demand by openConnection and set to null only by Dispose. SqlClient allows one
        /// open reader per connection unless the connection string enables multiple active result
        /// sets, so a reader returned from here must be closed before the next command.
        /// </summary>
        private SqlConnection oConnection;
        /// <summary>
        /// Guards Dispose(bool) so the connection is released at most once. It is set only on the
        /// disposing path.
        /// </summary>
        private bool alreadyDisposed;
        /// <summary>
        /// Seconds applied to each SqlCommand's CommandTimeout; the bulk copies set their own
        /// timeouts instead. ADO.NET reads a CommandTimeout of 0 as no limit, so a setting that
        /// converts to 0 lets commands wait indefinitely.
        /// </summary>
        private int commandTimeout = 0;

        /// <summary>
        /// Creating the SqlConnection does not open it, so the constructor does no network work. A
        /// malformed connection string is rejected here by SqlConnection, and the timeout setting
        /// is read once for all later commands.
        /// </summary>
        public dbConnection(string connectionstring)
        {
            oConnection = new SqlConnection(connectionstring);
            commandTimeout = Conversions.xc2Int(SharePointHelper.getAppSettings("DISCOVERYTIMEOUT"));
            alreadyDisposed = false;
        }

        #region IDisposable Members

        /// <summary>
        /// Implementation of Dispose according to .NET guidelines
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) releases the connection, and SuppressFinalize tells the garbage
            // collector this object needs no finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Virtual dispose method to allow overrides if different classes require additional disposal logic.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!alreadyDisposed)
            {
                // Work happens only when disposing is true, because a managed SqlConnection must
                // not be touched from a finalizer. A call with false therefore leaves the object
                // still disposable.
                if (disposing)
                {
                    if (oConnection != null)
                    {
                        oConnection.Dispose();
                        // Nulling the field turns any later use of this instance into a
                        // NullReferenceException.
                        oConnection = null;
                    }
                    alreadyDisposed = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Opens the shared connection when it is Closed or Broken and returns it. In any other
        /// state it is returned unchanged, so calling this before every command doesn't reopen a
        /// connection that is already open. Open errors are not caught here.
        /// </summary>
        private System.Data.SqlClient.SqlConnection openConnection()
        {
            if (oConnection.State == System.Data.ConnectionState.Closed || oConnection.State == System.Data.ConnectionState.Broken)
            {
                oConnection.Open();
            }
            return oConnection;
        }

        /// <summary>
        /// Closes the connection without disposing it, so the next SQL method reopens it through
        /// openConnection.
        /// </summary>
        public void closeConnection()
        {
            if (oConnection.State != System.Data.ConnectionState.Closed)
            {
                oConnection.Close();
            }
        }

        /// <summary>
        /// Runs a text query with an optional parameter list and returns the open reader. It
        /// returns null when setting up or executing the command throws, after logging the query
        /// text and stack trace. The connection is opened before the try, so a failure to open
        /// propagates. Disposing the command at the end of the using block leaves the returned
        /// reader usable. The caller must close the reader, which also frees the connection for the
        /// next command.
        /// </summary>
        public SqlDataReader GetDatareaderWParms(string sSQL, List<SqlParameter> sqlParameter)
        {
            openConnection();
            SqlDataReader oReader = null;

            try
            {                
                using (System.Data.SqlClient.SqlCommand oCmd = oConnection.CreateCommand())
                {
                    try
                    {
                        oCmd.CommandType = CommandType.Text;
                        oCmd.Connection = oConnection;
                        oCmd.CommandTimeout = commandTimeout;
                        oCmd.CommandText = sSQL;
                        if(sqlParameter != null)
                            oCmd.Parameters.AddRange(sqlParameter.ToArray());
                        oReader = oCmd.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        // LogError and continue.
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                            "Error - Connection.executeDataReader - Query: " + sSQL + " \nException: " + ex.StackTrace.ToString(), TraceSwitches.DatabaseTiming, true);
                    }
                }
            }
            catch { }
            // Null here means the command failed, so callers must check for it before calling
            // Read.
            return oReader;

        }

        /// <summary>
        /// Same flow as the list overload, but the parameters come from a name/value dictionary
        /// typed by SetSQLParameters, and the query is traced at Verbose level before it runs.
        /// </summary>
        public SqlDataReader GetDatareaderWParms(string sSQL, Dictionary<string, object> hshParm)
        {
            openConnection();
            SqlDataReader oReader = null;
            
            try
            {
                Log.Instance.WriteTrace(TraceLevel.Verbose, "executeDataReader - Query: " + sSQL, TraceSwitches.DatabaseTiming, true);
                using (System.Data.SqlClient.SqlCommand oCmd = oConnection.CreateCommand())
                {
                    try
                    {
                        oCmd.CommandType = CommandType.Text;
                        oCmd.Connection = oConnection;
                        oCmd.CommandText = sSQL;
                        oCmd.CommandTimeout = commandTimeout;
                        if (hshParm != null)
                            SetSQLParameters(oCmd, hshParm);
                        oReader = oCmd.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        // LogError and continue.
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                            "Error - Connection.executeDataReader - Query: " + sSQL + " \nException: " + ex.StackTrace.ToString(), TraceSwitches.DatabaseTiming, true);
                    }
                }
            }
            catch { }
            return oReader;
        }

        /// <summary>
        /// Adds one parameter per dictionary entry directly to cmd, choosing the SqlDbType from the
        /// runtime type of the value. A null dictionary makes the foreach throw; the dictionary
        /// overload of GetDatareaderWParms checks for null before calling this.
        /// </summary>
        public void SetSQLParameters(SqlCommand cmd, Dictionary<string, object> hshParm)
        {
            foreach (string parmName in hshParm.Keys)
            {
                // NVarChar is the fallback for any value not matched below, such as a string, a
                // long or null. For example, 5L is not Int32, so it is sent as NVarChar.
                SqlDbType oParmType = SqlDbType.NVarChar;
                object oParmValue = hshParm[parmName];
                // The tests check unrelated value types and byte[], so a value can match at most
                // one branch and their order doesn't change the result.
                if (oParmValue is Guid)
                {
                    oParmType = SqlDbType.UniqueIdentifier;
                }
                else if (oParmValue is Int32)
                {
                    oParmType = SqlDbType.Int;
                }
                else if (oParmValue is Boolean)
                {
                    oParmType = SqlDbType.Bit;
                }
                else if (oParmValue is Decimal)
                {
                    oParmType = SqlDbType.Decimal;
                }
                else if (oParmValue is DateTime)
                {
                    oParmType = SqlDbType.DateTime;
                    // DateTime.MinValue (year 1) lies below the lowest SQL Server datetime,
                    // 1753-01-01, and SqlClient would reject it. It is swapped for
                    // SqlDateTime.MinValue, so an unset date is stored as 1753-01-01 00:00:00.
                    if ((DateTime)oParmValue == DateTime.MinValue)
                    {
                        oParmValue = System.Data.SqlTypes.SqlDateTime.MinValue;
                    }
                }
                else if (oParmValue is Byte[])
                {
                    oParmType = SqlDbType.VarBinary;
                }
                
                System.Data.SqlClient.SqlParameter parm = cmd.Parameters.Add(parmName, oParmType);
                if (oParmValue != null)
                {
                    parm.Value = oParmValue;
                }
                else
                {
                    // A null value becomes DBNull.Value, which ADO.NET sends as SQL NULL. A
                    // parameter whose Value is plain null would be treated as not supplied.
                    parm.Value = DBNull.Value;
                }
            }
        }

        /// <summary>
        /// Builds the same typed parameters as the command overload, but returns them as a new list
        /// for the List&lt;SqlParameter&gt; methods. A null dictionary gives an empty list rather
        /// than an error.
        /// </summary>
        public List<SqlParameter> SetSQLParameters(Dictionary<string, object> hshParm)
        {
            var list = new List<SqlParameter>();
            if (hshParm != null)
            {
                foreach (string parmName in hshParm.Keys)
                {
                    // This type mapping must stay the same as in the SqlCommand overload, or the
                    // two overloads will send the same value with different SqlDbTypes.
                    SqlDbType oParmType = SqlDbType.NVarChar;
                    object oParmValue = hshParm[parmName];
                    if (oParmValue is Guid)
                    {
                        oParmType = SqlDbType.UniqueIdentifier;
                    }
                    else if (oParmValue is Int32)
                    {
                        oParmType = SqlDbType.Int;
                    }
                    else if (oParmValue is Boolean)
                    {
                        oParmType = SqlDbType.Bit;
                    }
                    else if (oParmValue is Decimal)
                    {
                        oParmType = SqlDbType.Decimal;
                    }
                    else if (oParmValue is DateTime)
                    {
                        oParmType = SqlDbType.DateTime;
                        if ((DateTime)oParmValue == DateTime.MinValue)
                        {
                            oParmValue = System.Data.SqlTypes.SqlDateTime.MinValue;
                        }
                    }
                    else if (oParmValue is Byte[])
                    {
                        oParmType = SqlDbType.VarBinary;
                    }

                    SqlParameter parm = new SqlParameter(parmName, oParmType) { };

                    if (oParmValue != null)
                    {
                        parm.Value = oParmValue;
                    }
                    else
                    {
                        parm.Value = DBNull.Value;
                    }
                    list.Add(parm);
                }
            }
            return list;
        }

        /// <summary>
        /// ExecuteDataReader using specified Query
        /// </summary>
        /// <param name="_query">An sql select query to be executed</param>
        /// <returns>SqlDataReader if command is executed successfully else null</returns>
        public SqlDataReader executeDataReader(string _query)
        {
            // Runs the query text as given with no parameters, so any values must already be part
            // of the SQL string. Returning from inside the using block still disposes the command,
            // which leaves the reader open for the caller. A command error is logged and gives
            // null.
            openConnection();
            using (SqlCommand oCmd = oConnection.CreateCommand())
            {

                try
                {
                    oCmd.CommandType = CommandType.Text;
                    oCmd.Connection = oConnection;
                    oCmd.CommandText = _query;
                    oCmd.CommandTimeout = commandTimeout;
                    return oCmd.ExecuteReader();                    
                }
                catch (Exception ex)
                {
                    // LogError and continue.
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                       "Error - Connection.executeDataReader - Query: " + _query + " \nException: " + ex.StackTrace.ToString(), TraceSwitches.DatabaseTiming, true);
                }
                
            }
            return null;
        }

        /// <summary>
        /// Reads the first column of the first row as a DateTime. No row, a NULL column and any
        /// error all give DateTime.MinValue, so callers can't tell them apart. If executeDataReader
        /// returns null, Read throws NullReferenceException, which the catch logs. A column that is
        /// not a date makes GetDateTime throw InvalidCastException, which is also logged.
        /// </summary>
        public DateTime executeSingleColumnQuery(string query)
        {
            SqlDataReader rdr = null;
            DateTime dateValue = DateTime.MinValue;
            try
            {
                rdr = executeDataReader(query);
                if (rdr.Read())
                {
                    if (rdr[0] is DBNull)
                        dateValue = DateTime.MinValue;
                    else
                        dateValue = rdr.GetDateTime(0);
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                   string.Format("Error getting DateTime Field: '{0}'", ex.Message), TraceSwitches.TraverseSiteInfo, true);
            }
            finally
            {
                // The reader must be closed here because it holds the shared connection; while it
                // stays open, the next command on this instance can't run.
                if (rdr != null)
                    if (!rdr.IsClosed)
                    {
                        rdr.Close();
                        rdr.Dispose();
                    }
                rdr = null;
            }
            return dateValue;
        }

        /// <summary>
        /// Parameterized form of the method above, reading through GetDatareaderWParms. The same
        /// DateTime.MinValue rules apply, and the reader is closed in finally for the same reason.
        /// </summary>
        public DateTime executeSingleColumnQuery(string query, List<SqlParameter> Parameters)
        {
            SqlDataReader rdr = null;
            DateTime dateValue = DateTime.MinValue;
            try
            {
                rdr = GetDatareaderWParms(query,Parameters);
                if (rdr.Read())
                {
                    if (rdr[0] is DBNull)
                        dateValue = DateTime.MinValue;
                    else
                        dateValue = rdr.GetDateTime(0);
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                   string.Format("Error getting DateTime Field: '{0}'", ex.Message), TraceSwitches.TraverseSiteInfo, true);
            }
            finally
            {
                if (rdr != null)
                    if (!rdr.IsClosed)
                    {
                        rdr.Close();
                    }                
            }
            return dateValue;
        }

        /// <summary>
        /// Returns the first column of the first row through Convert.ToInt32, so int, smallint and
        /// decimal values all convert. No row gives 0. A NULL column makes Convert.ToInt32 throw on
        /// DBNull, and a bigint above Int32.MaxValue overflows; both are logged and give 0.
        /// </summary>
        public int executeSingleIntegerColumnQuery(string query,List<SqlParameter> Parameters)
        {
            SqlDataReader rdr = null;
            int result = 0;
            try
            {
                rdr = GetDatareaderWParms(query, Parameters);
                if (rdr.Read())
                {                    
                    // Decimals are rounded to the nearest even integer, so 7.5 gives 8 and 2.5
                    // gives 2. A COUNT(*) of 42 gives 42.
                    result = Convert.ToInt32(rdr[0]);
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                   string.Format("Error getting Int Field: '{0}'", ex.Message), TraceSwitches.TraverseSiteInfo, true);
            }
            finally
            {
                if (rdr != null)
                    if (!rdr.IsClosed)
                    {
                        rdr.Close();
                    }                
            }
            return result;
        }        

        /// <summary>
        /// Executes the specified select query using the connection object and returns the dataset of resultset.
        /// </summary>
        /// <param name="_query">Select query to be executed</param>
        /// <returns>DataTable containing the data of the resuktset.</returns>
        public DataTable executeSelectQuery(string _query, List<SqlParameter> sqlParameters = null)
        {
            // _result starts as an empty table, so a query that finds no rows returns an empty
            // DataTable. Any error returns null, including a failure to open the connection,
            // because here the open happens inside the try.
            DataTable _result = new DataTable();
            using (SqlCommand oCmd = oConnection.CreateCommand())
            {                                
                try
                {
                    // openConnection returns the shared connection, so this assignment also
                    // ensures it is open. Because it is already open, Fill leaves it open
                    // afterwards.
                    oCmd.Connection = openConnection();
                    oCmd.CommandText = _query;
                    oCmd.CommandTimeout = commandTimeout;
                    // Null and empty lists add nothing, so both the default argument and the empty
                    // list from the dictionary overload work.
                    if (sqlParameters != null && sqlParameters.Count > 0)
                        oCmd.Parameters.AddRange(sqlParameters.ToArray());
                    oCmd.ExecuteNonQuery();
                    // The adapter uses oCmd as its select command, with its parameters and
                    // timeout. Fill adds the result set's columns and rows to _result.
                    using (var adapter = new SqlDataAdapter(oCmd))
                    {
                        adapter.Fill(_result);
                    }                    
                }
                catch (Exception ex)
                {
                    //LogError and continue.
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                       string.Format("Error - Connection.executeSelectQuery - Query: {0} \nMessage: {1} \nException: {2}", _query,ex.Message,ex.StackTrace.ToString()), TraceSwitches.DatabaseTiming, true);
                    _result = null;
                }
            }
            return _result;
        }
    
        /// <summary>
        /// Converts the dictionary to SqlParameters, giving an empty list for null, and delegates.
        /// Results and error handling therefore match the list overload.
        /// </summary>
        public DataTable executeSelectQuery(string _query, Dictionary<string, object> hshParm)
        {                        
            List<SqlParameter> sqlParameterList = SetSQLParameters(hshParm);
            DataTable _result = executeSelectQuery(_query, sqlParameterList);
            sqlParameterList = null;
            return _result;
        }

        /// <summary>
        /// Runs one command inside a local transaction started on the shared connection. On success
        /// it commits and returns the count from ExecuteNonQuery; on any error it rolls back, logs
        /// and returns 0. BeginTransaction needs an open connection, which is why openConnection
        /// runs first.
        /// </summary>
        public int executeInsertQuery(string _query, List<SqlParameter> sqlParameter)
        {
            int iRowsAffected = 0;
            openConnection();
            using (SqlTransaction sqlTran = oConnection.BeginTransaction())
            {
                using (SqlCommand oCmd = oConnection.CreateCommand())
                {
                    try
                    {
                        oCmd.CommandType = CommandType.Text;
                        oCmd.Connection = oConnection;
                        // SqlClient rejects a command on a connection with a pending local
                        // transaction unless the command's Transaction is set to it.
                        oCmd.Transaction = sqlTran;
                        oCmd.CommandTimeout = commandTimeout;
                        oCmd.CommandText = _query;
                        // sqlParameter must not be null: ToArray would throw inside the try, the
                        // transaction would be rolled back, and 0 would be returned.
                        oCmd.Parameters.AddRange(sqlParameter.ToArray());
                        // ExecuteNonQuery returns the rows affected summed over the batch, or -1
                        // when counts are turned off with SET NOCOUNT ON. A result of 0 can
                        // therefore mean either an error or a statement that touched no rows.
                        iRowsAffected = oCmd.ExecuteNonQuery();
                        sqlTran.Commit();
                    }
                    catch (Exception ex)
                    {
                        // LogError and continue.
                        sqlTran.Rollback();
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                            "Error - Connection.executeInsertQuery - Query: " + _query + " \nException: " + ex.StackTrace.ToString(), TraceSwitches.DatabaseTiming, true);
                        iRowsAffected = 0;
                    }
                }
            }
            return iRowsAffected;
        }

        /// <summary>
        /// Same command without a transaction, so statements commit under SQL Server autocommit. A
        /// multi-statement batch that fails partway keeps the statements that already ran. A null
        /// parameter list throws at ToArray and is logged as a failure that returns 0.
        /// </summary>
        public int executeInsertQueryNoTrans(string _query, List<SqlParameter> sqlParameter)
        {
            int iRowsAffected = 0;
            openConnection();
            using (System.Data.SqlClient.SqlCommand oCmd = oConnection.CreateCommand())
            {
                try
                {
                    oCmd.CommandType = CommandType.Text;
                    oCmd.Connection = oConnection;
                    oCmd.CommandText = _query;
                    oCmd.CommandTimeout = commandTimeout;
                    oCmd.Parameters.AddRange(sqlParameter.ToArray());
                    iRowsAffected = oCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // LogError and continue.
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                        "Error - Connection.executeInsertQuery - Query: " + _query + " \nException: " + ex.StackTrace.ToString(), TraceSwitches.DatabaseTiming, true);
                    iRowsAffected = 0;
                }
            }
            return iRowsAffected;
        }
        /// <summary>
        /// Follows the same transaction flow as executeInsertQuery; only the log text differs, so
        /// the SQL text alone decides what the statement does.
        /// </summary>
        public int executeUpdateQuery(string _query, List<SqlParameter> sqlParameter)
        {
            int iRowsAffected = 0; 
            openConnection();
            using (SqlTransaction sqlTran = oConnection.BeginTransaction())
            {
                using (System.Data.SqlClient.SqlCommand oCmd = oConnection.CreateCommand())
                {
                    try
                    {
                        oCmd.CommandType = CommandType.Text;
                        oCmd.Connection = oConnection;
                        oCmd.Transaction = sqlTran;
                        oCmd.CommandTimeout = commandTimeout;
                        oCmd.CommandText = _query;
                        oCmd.Parameters.AddRange(sqlParameter.ToArray());
                        iRowsAffected = oCmd.ExecuteNonQuery();
                        sqlTran.Commit();
                    }
                    catch (Exception ex)
                    {
                        // LogError and continue.
                        sqlTran.Rollback();
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                            "Error - Connection.executeUpdateQuery - Query: " + _query + " \nException: " + ex.StackTrace.ToString(), TraceSwitches.DatabaseTiming, true);
                        iRowsAffected = 0;
                    }
                }
            }
            return iRowsAffected;
        }

        /// <summary>
        /// Autocommit counterpart of executeUpdateQuery. Like executeInsertQueryNoTrans, it needs a
        /// non-null parameter list.
        /// </summary>
        public int executeUpdateQueryNoTrans(string _query, List<SqlParameter> sqlParameter)
        {
            int iRowsAffected = 0;
            openConnection();
            using (SqlCommand oCmd = oConnection.CreateCommand())
            {
                try
                {
                    oCmd.CommandType = CommandType.Text;
                    oCmd.Connection = oConnection;
                    oCmd.CommandText = _query;
                    oCmd.CommandTimeout = commandTimeout;
                    oCmd.Parameters.AddRange(sqlParameter.ToArray());
                    iRowsAffected = oCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // LogError and continue.
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                        "Error - Connection.executeUpdateQuery - Query: " + _query + " \nException: " + ex.StackTrace.ToString(), TraceSwitches.DatabaseTiming, true);
                    iRowsAffected = 0;
                }
            }
            return iRowsAffected;
        }
        /// <summary>
        /// Transactional delete. Unlike the insert and update versions, it accepts a null parameter
        /// list and then runs the SQL without parameters.
        /// </summary>
        public int executeDeleteQuery(string _query, List<SqlParameter> sqlParameter)
        {
            int iRowsAffected = 0;
            openConnection();
            using (SqlTransaction sqlTran = oConnection.BeginTransaction())
            {
                using (SqlCommand oCmd = oConnection.CreateCommand())
                {
                    try
                    {
                        oCmd.CommandType = CommandType.Text;
                        oCmd.Connection = oConnection;
                        oCmd.Transaction = sqlTran;
                        oCmd.CommandTimeout = commandTimeout;
                        oCmd.CommandText = _query;
                        if (sqlParameter != null)
                            oCmd.Parameters.AddRange(sqlParameter.ToArray());
                        iRowsAffected = oCmd.ExecuteNonQuery();
                        sqlTran.Commit();
                    }
                    catch (Exception ex)
                    {
                        // LogError and continue.
                        sqlTran.Rollback();
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                            "Error - Connection.executeDeleteQuery - Query: " + _query + " \nException: " + ex.StackTrace.ToString(), TraceSwitches.DatabaseTiming, true);
                        iRowsAffected = 0;
                    }
                }
            }
            return iRowsAffected;
        }

        /// <summary>
        /// Autocommit delete. A null list throws at ToArray, which is logged as a failure that
        /// returns 0.
        /// </summary>
        public int executeDeleteQueryNoTrans(string _query, List<SqlParameter> sqlParameter)
        {
            int iRowsAffected = 0;
            openConnection();
            using (SqlCommand oCmd = oConnection.CreateCommand())
            {
                try
                {
                    oCmd.CommandType = CommandType.Text;
                    oCmd.Connection = oConnection;
                    oCmd.CommandText = _query;
                    oCmd.CommandTimeout = commandTimeout;
                    oCmd.Parameters.AddRange(sqlParameter.ToArray());
                    iRowsAffected = oCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // LogError and continue.
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                        "Error - Connection.executeDeleteQuery - Query: " + _query + " \nException: " + ex.StackTrace.ToString(), TraceSwitches.DatabaseTiming, true);
                    iRowsAffected = 0;
                }
            }
            return iRowsAffected;
        }        

        /// <summary>
        /// Copies every row of dt into destinationTable with SqlBulkCopy inside a local transaction
        /// on the shared connection. On success it commits and returns dt.Rows.Count, because
        /// WriteToServer returns no count. On any error it rolls back so none of the rows stay,
        /// logs, and returns 0.
        /// </summary>
        public int executeInsertQueryBatch(string destinationTable,System.Data.DataTable dt, List<colMap> ColumnMappings)
        {
            int iRowsAffected = 0;
            openConnection();
            using (System.Data.SqlClient.SqlTransaction sqlTran = oConnection.BeginTransaction())
            {
                using (System.Data.SqlClient.SqlBulkCopy bcp = new System.Data.SqlClient.SqlBulkCopy(oConnection, System.Data.SqlClient.SqlBulkCopyOptions.Default, sqlTran))
                {
                    // Allows 60 seconds for the whole copy, independent of commandTimeout. A load
                    // that takes longer fails and is rolled back in full.
                    bcp.BulkCopyTimeout = 60;
                    bcp.DestinationTableName = destinationTable;
                    // A null list throws here, before the try, and the uncommitted transaction is
                    // rolled back when its using block disposes it. An empty list leaves
                    // SqlBulkCopy matching columns by ordinal position.
                    foreach (colMap item in ColumnMappings)
                    {
                        // Each entry maps one source column to one destination column. A mapping
                        // that doesn't match either table is reported when WriteToServer runs,
                        // which lands in the catch.
                        bcp.ColumnMappings.Add(item.colfrom, item.colto);
                    }
                    try
                    {
                        bcp.WriteToServer(dt);
                        sqlTran.Commit();
                        Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("UpdateDataTable: {0} was Updated with {1} records", destinationTable, dt.Rows.Count), TraceSwitches.DatabaseTiming, true);
                        iRowsAffected = dt.Rows.Count;
                    }
                    catch (Exception ex)
                    {
                        sqlTran.Rollback();
                        Log.Instance.WriteTrace(TraceLevel.Error, string.Format("UpdateDataTable: {0} updates were Rolledback due to error : {1}", destinationTable, ex.Message), TraceSwitches.DatabaseTiming, true);
                    }
                    finally
                    {
                        bcp.Close();
                    }
                }
            }
            return iRowsAffected;
        }

        /// <summary>
        /// Same DataTable copy as executeInsertQueryBatch, but with default options and no outer
        /// transaction to roll back. On success it returns dt.Rows.Count; on error it logs and
        /// returns 0.
        /// </summary>
        public int executeInsertQueryBatchNoTrans(string destinationTable, System.Data.DataTable dt, List<colMap> ColumnMappings)
        {
            int iRowsAffected = 0;
            openConnection();
            using (System.Data.SqlClient.SqlBulkCopy bcp = new System.Data.SqlClient.SqlBulkCopy(oConnection))
            {
                bcp.BulkCopyTimeout = 60;
                bcp.DestinationTableName = destinationTable;
                foreach (colMap item in ColumnMappings)
                {
                    bcp.ColumnMappings.Add(item.colfrom, item.colto);
                }
                try
                {
                    bcp.WriteToServer(dt);
                    Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("UpdateDataTable: {0} was Updated with {1} records", destinationTable, dt.Rows.Count), TraceSwitches.DatabaseTiming, true);
                    iRowsAffected = dt.Rows.Count;
                }
                catch (Exception ex)
                {
                    Log.Instance.WriteTrace(TraceLevel.Error, string.Format("UpdateDataTable: {0} updates were Rolledback due to error : {1}", destinationTable, ex.Message), TraceSwitches.DatabaseTiming, true);
                }
                finally
                {
                    bcp.Close();
                }
            }
            return iRowsAffected;
        }

        /// <summary>
        /// Streams rows from reader into destinationTable, so the source never has to be held in
        /// memory. WriteToServer reads the reader to its end, but this method does not close it, so
        /// closing is left to the caller.
        /// </summary>
        public int executeInsertQueryBatchNoTrans(string destinationTable, System.Data.IDataReader reader, List<colMap> ColumnMappings)
        {
            int iRowsAffected = 0;
            openConnection();
            
            // CheckConstraints and FireTriggers make the load honour check constraints and insert
            // triggers. KeepNulls writes source NULLs instead of column defaults, and TableLock
            // takes a bulk update lock for the load. UseInternalTransaction runs each batch in its
            // own transaction and can't be combined with an external one, which is why null is
            // passed.
            SqlBulkCopyOptions bulkCopySetting = SqlBulkCopyOptions.CheckConstraints | SqlBulkCopyOptions.TableLock | 
                                                 SqlBulkCopyOptions.KeepNulls | SqlBulkCopyOptions.FireTriggers | SqlBulkCopyOptions.UseInternalTransaction;
            using (System.Data.SqlClient.SqlBulkCopy bcp = new System.Data.SqlClient.SqlBulkCopy(oConnection,bulkCopySetting,null))
            {
                // A timeout of 0 removes the time limit, so a long copy is not cut off.
                bcp.BulkCopyTimeout = 0;
                bcp.DestinationTableName = destinationTable;
                // With UseInternalTransaction, each 1000 rows commit separately. For 2,500 rows
                // with a failure at row 2,200, the first 2,000 rows remain in the table and rows
                // from 2,001 on are not saved.
                bcp.BatchSize = 1000;
                
                // Null or empty mappings leave SqlBulkCopy matching columns by ordinal position.
                if (ColumnMappings != null)
                {
                    foreach (colMap item in ColumnMappings)
                    {
                        bcp.ColumnMappings.Add(item.colfrom, item.colto);                        
                    }
                }
                
                try
                {                    
                    Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Start of Bulk Copy for {0}", destinationTable), TraceSwitches.DatabaseTiming, true);
                    bcp.WriteToServer(reader);
                    Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("End of Bulk Copy for {0}", destinationTable), TraceSwitches.DatabaseTiming, true);
                }
                catch (Exception ex)
                {
                    Log.Instance.WriteTrace(TraceLevel.Error, string.Format("UpdateDataTable: {0} updates were Rolledback due to error : {1}", destinationTable, ex.Message), TraceSwitches.DatabaseTiming, true);
                }
                finally
                {
                    bcp.Close();
                }
            }
            return iRowsAffected;
        }

        /// <summary>
        /// Has the SqlRowsCopied event signature, so it can be attached to a SqlBulkCopy. It logs
        /// the running total in e.RowsCopied each time the copy's NotifyAfter interval is reached.
        /// </summary>
        public void s_SqlRowsCopied(object sender, System.Data.SqlClient.SqlRowsCopiedEventArgs e)
        {
            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Updated {0} records", e.RowsCopied), TraceSwitches.DatabaseTiming, true);
        }

        /// <summary>
        /// Runs the SQL string as given, under autocommit and without parameters. Errors log only
        /// the exception message, not the stack trace, and give 0.
        /// </summary>
        public int executeNonQuery(string Sql)
        {
            int iRowsAffected = 0;
            openConnection();
            using (System.Data.SqlClient.SqlCommand oCmd = oConnection.CreateCommand())
            {
                try
                {
                    oCmd.CommandType = CommandType.Text;
                    oCmd.Connection = oConnection;
                    oCmd.CommandTimeout = commandTimeout;
                    oCmd.CommandText = Sql;
                    iRowsAffected = oCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // LogError and continue.
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                        "Error - Connection.executeNonQuery - Query: " + Sql + " \nException: " + ex.Message, TraceSwitches.DatabaseTiming, true);
                    iRowsAffected = 0;
                }
            }
            return iRowsAffected;
        }

        /// <summary>
        /// Wraps the statement in a local transaction and commits on success. On error the catch
        /// only logs and returns 0; the uncommitted transaction is then rolled back when the using
        /// block disposes it.
        /// </summary>
        public int executeNonQueryTranaction(string Sql)
        {
            int iRowsAffected = 0;
            openConnection();
            using (SqlTransaction sqlTran = oConnection.BeginTransaction())
            {
                using (System.Data.SqlClient.SqlCommand oCmd = oConnection.CreateCommand())
                {
                    try
                    {
                        oCmd.CommandType = CommandType.Text;
                        oCmd.Connection = oConnection;
                        oCmd.CommandTimeout = commandTimeout;
                        oCmd.Transaction = sqlTran;
                        oCmd.CommandText = Sql;
                        iRowsAffected = oCmd.ExecuteNonQuery();
                        sqlTran.Commit();
                    }
                    catch (Exception ex)
                    {
                        // LogError and continue.
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                            "Error - Connection.executeNonQuery - Query: " + Sql + " \nException: " + ex.Message, TraceSwitches.DatabaseTiming, true);
                        iRowsAffected = 0;
                    }
                }
            }
            return iRowsAffected;
        }

        /// <summary>
        /// Parameterized form of the method above, with the same commit and rollback-on-dispose
        /// behaviour. sqlParameters must be non-null, or ToArray throws inside the try and 0 is
        /// returned.
        /// </summary>
        public int executeNonQueryTranaction(string Sql, List<SqlParameter> sqlParameters)
        {
            int iRowsAffected = 0;
            openConnection();
            using (SqlTransaction sqlTran = oConnection.BeginTransaction())
            {
                using (System.Data.SqlClient.SqlCommand oCmd = oConnection.CreateCommand())
                {
                    try
                    {
                        oCmd.CommandType = CommandType.Text;
                        oCmd.Connection = oConnection;
                        oCmd.Transaction = sqlTran;
                        oCmd.CommandTimeout = commandTimeout;
                        oCmd.CommandText = Sql;
                        oCmd.Parameters.AddRange(sqlParameters.ToArray());
                        iRowsAffected = oCmd.ExecuteNonQuery();
                        sqlTran.Commit();
                    }
                    catch (Exception ex)
                    {
                        // LogError and continue.
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Error,
                            "Error - Connection.executeNonQuery - Query: " + Sql + " \nException: " + ex.Message, TraceSwitches.DatabaseTiming, true);
                        iRowsAffected = 0;
                    }
                }
            }
            return iRowsAffected;
        }

    }
}
