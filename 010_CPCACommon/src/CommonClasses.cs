/*
 * Runs text SQL against SQL Server through one SqlConnection per dbConnection instance, offering
 * readers, single date or integer reads, DataTables and row-count statements with or without a
 * local transaction. The execute methods open the shared connection on demand, build a SqlCommand
 * with the 2000-second timeout, and on a failure inside command execution log through Logger and
 * return a sentinel (null, DateTime.MinValue, 0 or -1) instead of throwing. Name-keyed parameter
 * dictionaries are turned into typed SqlParameters by SetSQLParameters, and the dictionary
 * overloads then delegate to the list overloads. GetUserTokenFromDb builds on these helpers to
 * read stored tokens for one user, and the remaining classes are plain property holders.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using System.Security.Cryptography;
using ConfigFrameWork;
using Microsoft.SharePoint;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace CPCACommon
{
    /// <summary>
    /// Owns a single SqlConnection for its lifetime and should be disposed, for example in a using
    /// block. No method may be called after Dispose, because Dispose sets the connection to null
    /// and openConnection dereferences it. Readers returned by this instance stay tied to that same
    /// connection.
    /// </summary>
    public class dbConnection : IDisposable
    {

        #region /* MEMBER & LOCAL VARIABLES - Private to this class */

        /// <summary>
        /// Lets Dispose run more than once: the second and later calls see true and do nothing.
        /// </summary>
        private bool alreadyDisposed = false;
        /// <summary>
        /// Measured in seconds, as SqlCommand.CommandTimeout is, so 2000 allows a command roughly
        /// 33 minutes before it times out.
        /// </summary>
        private int commandTimeout;

        /// <summary>
        /// Wraps a literal in single quotes for GetParamFilledSQL; for example
        /// String.Format(QuotedString, "abc") gives 'abc'.
        /// </summary>
        public const string QuotedString = "'{0}'";
        /// <summary>
        /// Created in the constructor but opened lazily by openConnection, and then reused by every
        /// command this instance runs.
        /// </summary>
        private SqlConnection oConnection;


        #endregion /* MEMBER & LOCAL VARIABLES - Private to this class */

        #region /* CONSTRUCTOR & DESTRUCTORS & DISPOSE()'s */

        public dbConnection(string connectionstring)
        {
            // Constructing the SqlConnection does not contact the server; a malformed connection
            // string is rejected here, while an unreachable server only fails at the first
            // openConnection.
            oConnection = new SqlConnection(connectionstring);
            //Default for executing query timeout
            commandTimeout = 2000;
            alreadyDisposed = false;
        }


        public void Dispose()
        {

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// On Dispose, close all open readers and connections. Dispose System resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The guard keeps the connection from being disposed twice.
            if (!this.alreadyDisposed)
            {
                // Only the disposing path releases anything; a call with false leaves the flag
                // unset and does nothing.
                if (disposing)
                {

                    if (oConnection != null)
                    {
                        oConnection.Dispose();
                        // Setting the field to null is what makes any later use of the instance
                        // fail, since openConnection reads its State.
                        oConnection = null;
                    }

                    this.alreadyDisposed = true;
                }
            }
        }
        #endregion /* CONSTRUCTOR & DESTRUCTORS & DISPOSE()'s */



        #region /* HELPER Method */

        /// <summary>
        /// Returns the shared connection after making sure it is usable. Several methods call this
        /// before their try block, so a failure to connect propagates to their caller instead of
        /// being logged.
        /// </summary>
        private SqlConnection openConnection()
        {
            // Opens only from Closed or Broken; an already open or in-use connection is returned
            // unchanged, so repeated calls are cheap.
            if (oConnection.State == ConnectionState.Closed || oConnection.State == ConnectionState.Broken)
            {
                oConnection.Open();
            }
            return oConnection;

        }

        /// <summary>
        /// Closes without disposing, so the instance stays usable and the next execute call reopens
        /// the connection through openConnection.
        /// </summary>
        public void closeConnection()
        {
            if (oConnection.State != ConnectionState.Closed)
            {
                oConnection.Close();
            }
        }

        /// <summary>
        /// Executes the supplied SQL and returns a DataReader
        /// </summary>
        /// <param name="sSQL"></param>
        /// <returns></returns>
        public SqlDataReader GetDatareaderWParms(string sSQL,
                                  List<SqlParameter> sqlParameter
                                 )
        {
            // Outside both try blocks, so a connection failure reaches the caller rather than
            // producing a null reader.
            openConnection();
            SqlDataReader dr = null;

            try
            {
                using (SqlCommand sqlCommand = oConnection.CreateCommand())
                {

                    try
                    {
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.Connection = oConnection;
                        sqlCommand.CommandTimeout = commandTimeout;
                        sqlCommand.CommandText = sSQL;
                        if (sqlParameter != null)
                        {
                            // A SqlParameter can belong to only one command's parameter
                            // collection, so the caller must pass a fresh list for each call
                            // instead of reusing one.
                            sqlCommand.Parameters.AddRange(sqlParameter.ToArray());
                        }
                        // The open reader holds the shared connection. The caller must close it
                        // before running another command on this instance, unless the connection
                        // string enables multiple active result sets.
                        dr = sqlCommand.ExecuteReader();
                    }
                    catch (System.Exception x)
                    {
                        // The log records the stack trace but not the exception message, and dr
                        // stays null.
                        Logger.Log.WriteTrace(TraceLevel.Error, "Error - Connection.executeDataReader - Query: " + sSQL + " \nException: " + x.StackTrace.ToString(), ServiceConfiguration.TraceSwitches.General);
                    }


                }
            }
            catch
            {
                // don't care
            }
            // Null means the command failed; executeSingleColumnQuery and
            // executeSingleIntegerColumnQuery rely on their own catch blocks to turn the resulting
            // null dereference into their default value.
            return dr;
        }

        /// <summary>
        /// Same as the list overload, except the parameters are built from a name-to-value
        /// dictionary by the SetSQLParameters overload that adds them straight to the command, and
        /// the query text is traced at Verbose level first.
        /// </summary>
        public SqlDataReader GetDatareaderWParms(string sSQL,
                                  Dictionary<string, Object> hshParm
                                 )
        {
            openConnection();
            SqlDataReader dr = null;

            try
            {
                Logger.Log.WriteTrace(TraceLevel.Verbose, "executeDataReader - Query: " + sSQL, ServiceConfiguration.TraceSwitches.General);
                using (SqlCommand sqlCommand = oConnection.CreateCommand())
                {

                    try
                    {
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.Connection = oConnection;

                        sqlCommand.CommandText = sSQL;
                        sqlCommand.CommandTimeout = commandTimeout;
                        if (hshParm != null)
                        {
                            this.SetSQLParameters(sqlCommand, hshParm);
                        }
                        dr = sqlCommand.ExecuteReader();
                    }
                    catch (System.Exception x)
                    {
                        Logger.Log.WriteTrace(TraceLevel.Error, "Error - Connection.executeDataReader - Query: " + sSQL + " \nException: " + x.StackTrace.ToString(), ServiceConfiguration.TraceSwitches.General);
                    }


                }
            }
            catch
            {
                // don't care
            }
            return dr;
        }

        public string GetParamFilledSQL(string sSQL, Dictionary<string, Object> hshParm)
        {
            string sRetSQL = sSQL;

            if (hshParm != null)
            {
                foreach (string hshKey in hshParm.Keys)
                {
                    object hshObj = hshParm[hshKey];

                    // Only String, Guid, DateTime and Int32 values are substituted. Values of any
                    // other type, and null values, leave their placeholder in the SQL unchanged.
                    if (hshObj is String)
                    {
                        // Embedded single quotes are doubled before quoting; the value O'Brien
                        // becomes 'O''Brien'.
                        sRetSQL = sRetSQL.Replace(hshKey, String.Format(QuotedString, ((String)hshObj).Replace("'", "''")));
                    }
                    else if (hshObj is Guid)
                    {
                        sRetSQL = sRetSQL.Replace(hshKey, String.Format(QuotedString, hshObj));
                    }
                    else if (hshObj is DateTime)
                    {
                        // The date text comes from DataConversion.xcDate2String and is then
                        // wrapped in quotes like a string.
                        sRetSQL = sRetSQL.Replace(hshKey, String.Format(QuotedString, DataConversion.xcDate2String((DateTime)hshObj)));
                    }
                    else if (hshObj is Int32)
                    {
                        // Integers go in without quotes; 42 replaces its key as 42.
                        sRetSQL = sRetSQL.Replace(hshKey, hshObj.ToString());
                    }

                }
            }
            return sRetSQL;
        }


        /// <summary>
        /// Adds one typed parameter per dictionary entry directly to cmd. hshParm must not be null
        /// because its Keys are enumerated at once; the caller in this class checks for null first.
        /// </summary>
        public void SetSQLParameters(SqlCommand cmd, Dictionary<string, Object> hshParm)
        {
            foreach (string hshKey in hshParm.Keys)
            {
                // Strings, and any value whose type is not matched below, including null, are sent
                // as NVarChar.
                SqlDbType sqlType = SqlDbType.NVarChar;

                Object hshObj = hshParm[hshKey];

                if (hshObj is Guid)
                {
                    sqlType = SqlDbType.UniqueIdentifier;
                }
                else if (hshObj is Int32)
                {
                    sqlType = SqlDbType.Int;
                }
                else if (hshObj is Boolean)
                {
                    sqlType = SqlDbType.Bit;
                }
                else if (hshObj is Decimal)
                {
                    sqlType = SqlDbType.Decimal;
                }
                else if (hshObj is DateTime)
                {
                    sqlType = SqlDbType.DateTime;

                    // DateTime.MinValue (year 1) falls outside the SQL datetime range, which
                    // starts in 1753, so it is replaced by SqlDateTime.MinValue before being
                    // assigned.
                    if ((((DateTime)hshObj) == DateTime.MinValue))
                    {
                        hshObj = System.Data.SqlTypes.SqlDateTime.MinValue;
                    }
                }
                else if (hshObj is byte[])
                {
                    sqlType = SqlDbType.VarBinary;
                }

                // Parameters.Add both creates the parameter and attaches it to cmd; the key is
                // used as the parameter name, so it must carry the name used in the SQL, such as
                // @USERID.
                SqlParameter param = cmd.Parameters.Add(hshKey, sqlType);

                // A null dictionary value is sent as DBNull and keeps the NVarChar type chosen
                // above.
                if (hshObj != null)
                    param.Value = hshObj;
                else
                    param.Value = DBNull.Value;
            }
        }

        /// <summary>
        /// Same type mapping as the overload above, but the parameters are returned detached so the
        /// list overloads can attach them. A null dictionary gives an empty list.
        /// </summary>
        public List<SqlParameter> SetSQLParameters(Dictionary<string, Object> hshParm)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            if (hshParm != null)
            {
                foreach (string hshKey in hshParm.Keys)
                {
                    SqlDbType sqlType = SqlDbType.NVarChar;

                    Object hshObj = hshParm[hshKey];

                    if (hshObj is Guid)
                    {
                        sqlType = SqlDbType.UniqueIdentifier;
                    }
                    else if (hshObj is Int32)
                    {
                        sqlType = SqlDbType.Int;
                    }
                    else if (hshObj is Boolean)
                    {
                        sqlType = SqlDbType.Bit;
                    }
                    else if (hshObj is Decimal)
                    {
                        sqlType = SqlDbType.Decimal;
                    }
                    else if (hshObj is DateTime)
                    {
                        sqlType = SqlDbType.DateTime;

                        if ((((DateTime)hshObj) == DateTime.MinValue))
                        {
                            hshObj = System.Data.SqlTypes.SqlDateTime.MinValue;
                        }
                    }
                    else if (hshObj is byte[])
                    {
                        sqlType = SqlDbType.VarBinary;
                    }

                    // The parameter is not yet attached to any command; it joins one when a caller
                    // passes the list to Parameters.AddRange.
                    SqlParameter param = new SqlParameter(hshKey, sqlType);

                    if (hshObj != null)
                        param.Value = hshObj;
                    else
                        param.Value = DBNull.Value;

                    sqlParameters.Add(param);
                }
            }
            return sqlParameters;
        }

        /// <summary>
        /// Executes the supplied SQL and returns a DataReader
        /// </summary>
        /// <param name="_query"></param>
        /// <returns></returns>
        public SqlDataReader executeDataReader(string _query)
        {

            // ensure we are connected
            openConnection();

            // The command is disposed when the method returns, while the returned reader stays
            // open on the shared connection.
            using (SqlCommand sqlCommand = oConnection.CreateCommand())
            {
                try
                {
                    sqlCommand.CommandType = CommandType.Text;
                    sqlCommand.Connection = oConnection;
                    sqlCommand.CommandText = _query;
                    sqlCommand.CommandTimeout = commandTimeout;
                    // return the executed datareader
                    return sqlCommand.ExecuteReader();
                }
                catch (System.Exception x)
                {
                    // On failure the stack trace is logged and the method falls through to return
                    // null.
                    Logger.Log.WriteTrace(TraceLevel.Error, "Error - Connection.executeDataReader - Query: " + _query + " \nException: " + x.StackTrace.ToString(), ServiceConfiguration.TraceSwitches.General);
                }

            }
            return null;
        }

        /// <summary>
        /// Executes the supplied sql and returns the first result back from the datareader
        /// </summary>
        /// <param name="query">the query to execute</param>
        /// <returns>The result column of the query as a datetime (min date if null or error)</returns>
        public DateTime executeSingleColumnQuery(string query)
        {

            // Reads the first column of the first row as a DateTime. DateTime.MinValue stands for
            // no row, a NULL value or any error, so callers cannot tell these cases apart.
            SqlDataReader reader = null;
            DateTime dtResultDate = DateTime.MinValue;
            try
            {

                // If executeDataReader failed it returns null, and the Read call below throws; the
                // catch logs that and the result stays DateTime.MinValue.
                reader = executeDataReader(query);

                if (reader.Read())
                {
                    if (reader[0] is DBNull)
                    {
                        dtResultDate = DateTime.MinValue;
                    }
                    else
                    {
                        // GetDateTime requires the column to be a date type; any other type throws
                        // into the catch, giving DateTime.MinValue.
                        dtResultDate = reader.GetDateTime(0);
                    }
                }
            }

            catch (Exception ex)
            {
                Logger.Log.WriteTrace(TraceLevel.Error, String.Format("Error getting DateTime Field: '{0}'", ex.Message), ServiceConfiguration.TraceSwitches.General);
            }

            finally
            {
                // The reader must be closed before another command can run on the shared
                // connection.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader.Dispose();
                }
                reader = null;
            }

            return dtResultDate;
        }

        /// <summary>
        /// Executes the supplied sql and returns the first result back from the datareader
        /// </summary>
        /// <param name="query">the query to execute</param>
        /// <returns>The result column of the query as a datetime (min date if null or error)</returns>
        public DateTime executeSingleColumnQuery(string query, List<SqlParameter> Parameters)
        {

            SqlDataReader reader = null;
            DateTime dtResultDate = DateTime.MinValue;

            try
            {

                // Same flow as the query-only overload, using GetDatareaderWParms so the
                // parameters are attached; a null reader again ends in the catch with
                // DateTime.MinValue.
                reader = this.GetDatareaderWParms(query, Parameters);

                if (reader.Read())
                {
                    if (reader[0] is DBNull)
                    {
                        dtResultDate = DateTime.MinValue;
                    }
                    else
                    {
                        dtResultDate = reader.GetDateTime(0);
                    }
                }
            }

            catch (Exception ex)
            {
                Logger.Log.WriteTrace(TraceLevel.Error, String.Format("Error getting DateTime Field: '{0}'", ex.Message), ServiceConfiguration.TraceSwitches.General);
            }

            finally
            {
                // Closes the reader so the shared connection is free for the next command.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }

            return dtResultDate;
        }

        /// <summary>
        /// Reads the first column of the first row as an int, with 0 for no row, a NULL value or
        /// any error.
        /// </summary>
        public int executeSingleIntegerColumnQuery(string query, List<SqlParameter> Parameters)
        {

            SqlDataReader reader = null;
            int RecordCount = 0;

            try
            {

                reader = this.GetDatareaderWParms(query, Parameters);

                if (reader.Read())
                {

                    // Convert.ToInt32 accepts other numeric types: a bigint 7 gives 7, a decimal
                    // 3.5 rounds to 4, and DBNull throws into the catch, leaving 0.
                    RecordCount = Convert.ToInt32(reader[0]);
                }
            }

            catch (Exception ex)
            {
                Logger.Log.WriteTrace(TraceLevel.Error, String.Format("Error getting Int Field: '{0}'", ex.Message), ServiceConfiguration.TraceSwitches.General);
            }

            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }

            // A genuine count of 0 and a failure return the same value; only the error log tells
            // them apart.
            return RecordCount;
        }

        /// <summary>
        /// Executes the supplied SQL and returns a set of data as a DataTable.
        /// </summary>
        /// <param name="_query"></param>
        /// <returns></returns>
        public DataTable executeSelectQuery(string _query, List<SqlParameter> sqlParameters = null)
        {

            // Opens the connection inside the try, unlike most methods here, so a connection
            // failure is also logged and returns null instead of propagating.
            DataTable dtData = new DataTable();

            using (SqlCommand sqlCommand = oConnection.CreateCommand())
            {
                try
                {
                    sqlCommand.Connection = this.openConnection();
                    sqlCommand.CommandText = _query;
                    sqlCommand.CommandTimeout = commandTimeout;
                    // An empty list is skipped as well as null; each SqlParameter can join only
                    // one command, so callers must not reuse a list after passing it in.
                    if (sqlParameters != null && sqlParameters.Count > 0)
                    {
                        sqlCommand.Parameters.AddRange(sqlParameters.ToArray());
                    }

                    sqlCommand.ExecuteNonQuery();

                    using (SqlDataAdapter da = new SqlDataAdapter(sqlCommand))
                    {
                        // Fill reads every result row into dtData through the adapter, which uses
                        // the command already configured above.
                        da.Fill(dtData);
                    }


                    return dtData;
                }
                catch (Exception ex)
                {
                    Logger.Log.WriteTrace(TraceLevel.Error, String.Format("Error - Connection.executeSelectQuery - Query: {0} \nMessage: {1} \nException: {2}", _query, ex.Message, ex.StackTrace.ToString()), ServiceConfiguration.TraceSwitches.General);

                    // A null table means failure, while an empty table means the query returned no
                    // rows.
                    dtData = null;
                    return dtData;
                }
            }
        }

        /// <summary>
        /// Executes the supplied SQL and returns a set of data as a DataTable.
        /// </summary>
        /// <param name="_query"></param>
        /// <returns></returns>
        public DataTable executeSelectQuery(string _query, Dictionary<string, Object> hshParm
                            )
        {
            // A null dictionary becomes an empty list, so the query runs with no parameters.
            List<SqlParameter> Parameters = this.SetSQLParameters(hshParm);
            DataTable result = executeSelectQuery(_query, Parameters);
            Parameters = null;
            return result;
        }

        /// <summary>
        /// Executes the supplied SQL and returns the number of affected rows.
        /// </summary>
        /// <param name="_query"></param>
        /// <returns></returns>
        public int executeInsertQuery(string _query, List<SqlParameter> sqlParameter)
        {

            int iResult = 0;
            // ensure we are connected
            this.openConnection();
            // The statement runs inside its own local transaction on the shared connection; any
            // reader left open on this connection makes BeginTransaction fail, and that exception
            // reaches the caller.
            using (SqlTransaction oTransaction = oConnection.BeginTransaction())
            {
                using (SqlCommand sqlCommand = oConnection.CreateCommand())
                {
                    try
                    {
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.Connection = oConnection;
                        // A command on a connection with a pending local transaction must be
                        // enlisted in it explicitly, or ExecuteNonQuery throws.
                        sqlCommand.Transaction = oTransaction;
                        sqlCommand.CommandTimeout = commandTimeout;
                        sqlCommand.CommandText = _query;
                        if (sqlParameter != null)
                        {
                            sqlCommand.Parameters.AddRange(sqlParameter.ToArray());
                        }
                        iResult = sqlCommand.ExecuteNonQuery();
                        // Commits only after ExecuteNonQuery succeeds; the row count is returned
                        // after the commit.
                        oTransaction.Commit();
                        return iResult;
                    }
                    catch (System.Exception x)
                    {
                        // On failure the statement's changes are rolled back and 0 is returned,
                        // the same value as a statement that matched no rows.
                        oTransaction.Rollback();
                        Logger.Log.WriteTrace(TraceLevel.Error, "Error - Connection.executeInsertQuery - Query: " + _query + " \nException: " + x.StackTrace.ToString(), ServiceConfiguration.TraceSwitches.General);
                        iResult = 0;
                        return iResult;
                    }

                }
            }
        }

        /// <summary>
        /// Executes the supplied SQL and returns the number of affected rows.
        /// </summary>
        /// <param name="_query"></param>
        /// <returns></returns>
        public int executeInsertQueryNoTrans(string _query, List<SqlParameter> sqlParameter)
        {
            int iResult = 0;
            // ensure we are connected
            this.openConnection();
            // No transaction: the statement commits on its own as soon as it runs, and failures
            // are logged and returned as 0.
            using (SqlCommand sqlCommand = oConnection.CreateCommand())
            {
                try
                {
                    sqlCommand.CommandType = CommandType.Text;
                    sqlCommand.Connection = oConnection;
                    sqlCommand.CommandText = _query;
                    sqlCommand.CommandTimeout = commandTimeout;
                    if (sqlParameter != null)
                    {
                        sqlCommand.Parameters.AddRange(sqlParameter.ToArray());
                    }
                    iResult = sqlCommand.ExecuteNonQuery();
                    return iResult;
                }
                catch (System.Exception x)
                {
                    Logger.Log.WriteTrace(TraceLevel.Error, "Error - Connection.executeInsertQuery - Query: " + _query + " \nException: " + x.StackTrace.ToString(), ServiceConfiguration.TraceSwitches.General);
                    iResult = 0;
                    return iResult;
                }

            }
        }

        /// <summary>
        /// Executes the supplied SQL and returns the number of modified rows
        /// </summary>
        /// <param name="_query"></param>
        /// <param name="sqlParameter"></param>
        /// <returns></returns>
        public int executeUpdateQuery(string _query,
                              List<SqlParameter> sqlParameter
                             )
        {

            int iResult = 0;

            // ensure we are connected
            this.openConnection();
            // Same transaction pattern as executeInsertQuery: commit on success, rollback and 0 on
            // failure.
            using (SqlTransaction oTransaction = oConnection.BeginTransaction())
            {
                using (SqlCommand sqlCommand = oConnection.CreateCommand())
                {
                    try
                    {
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.Connection = oConnection;
                        sqlCommand.Transaction = oTransaction;
                        sqlCommand.CommandTimeout = commandTimeout;
                        sqlCommand.CommandText = _query;
                        if (sqlParameter != null)
                        {
                            sqlCommand.Parameters.AddRange(sqlParameter.ToArray());
                        }
                        iResult = sqlCommand.ExecuteNonQuery();
                        oTransaction.Commit();
                        // return the number of rows affected
                        return iResult;
                    }
                    catch (System.Exception x)
                    {
                        oTransaction.Rollback();
                        Logger.Log.WriteTrace(TraceLevel.Error, "Error - Connection.executeUpdateQuery - Query: " + _query + " \nException: " + x.StackTrace.ToString(), ServiceConfiguration.TraceSwitches.General);
                        iResult = 0;
                        return iResult;
                    }

                }
            }
        }

        /// <summary>
        /// Builds typed parameters from the dictionary (none for null) and runs the list overload
        /// without a transaction.
        /// </summary>
        public int executeUpdateQueryNoTrans(string _query,
                            Dictionary<string, Object> hshParm
                           )
        {
            List<SqlParameter> Parameters = this.SetSQLParameters(hshParm);
            return executeUpdateQueryNoTrans(_query, Parameters);
        }

        /// <summary>
        /// Runs the statement outside any transaction and returns the affected-row count, or 0
        /// after logging a failure.
        /// </summary>
        public int executeUpdateQueryNoTrans(string _query,
                                              List<SqlParameter> sqlParameter
                                             )
        {

            int iResult = 0;

            // ensure we are connected
            this.openConnection();
            using (SqlCommand sqlCommand = oConnection.CreateCommand())
            {
                try
                {
                    sqlCommand.CommandType = CommandType.Text;
                    sqlCommand.Connection = oConnection;
                    sqlCommand.CommandText = _query;
                    sqlCommand.CommandTimeout = commandTimeout;
                    if (sqlParameter != null)
                    {
                        sqlCommand.Parameters.AddRange(sqlParameter.ToArray());
                    }
                    iResult = sqlCommand.ExecuteNonQuery();

                    // return the number of rows affected
                    return iResult;
                }
                catch (System.Exception x)
                {
                    Logger.Log.WriteTrace(TraceLevel.Error, "Error - Connection.executeUpdateQuery - Query: " + _query + " \nException: " + x.StackTrace.ToString(), ServiceConfiguration.TraceSwitches.General);
                    iResult = 0;
                    return iResult;
                }

            }
        }


        /// <summary>
        /// Executes the supplied SQL and returns the number of modified rows
        /// </summary>
        /// <param name="_query"></param>
        /// <param name="sqlParameter"></param>
        /// <returns></returns>
        public int executeDeleteQuery(string _query,
                              List<SqlParameter> sqlParameter
                             )
        {
            int iResult = 0;

            // ensure we are connected
            this.openConnection();
            // Same commit-or-rollback pattern as executeInsertQuery, returning the affected-row
            // count or 0 on failure.
            using (SqlTransaction oTransaction = oConnection.BeginTransaction())
            {
                using (SqlCommand sqlCommand = oConnection.CreateCommand())
                {
                    try
                    {
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.Connection = oConnection;
                        sqlCommand.Transaction = oTransaction;
                        sqlCommand.CommandTimeout = commandTimeout;
                        sqlCommand.CommandText = _query;
                        if (sqlParameter != null)
                        {
                            sqlCommand.Parameters.AddRange(sqlParameter.ToArray());
                        }
                        iResult = sqlCommand.ExecuteNonQuery();
                        oTransaction.Commit();
                        // return the number of rows affected
                        return iResult;
                    }
                    catch (System.Exception x)
                    {
                        oTransaction.Rollback();
                        Logger.Log.WriteTrace(TraceLevel.Error, "Error - Connection.executeDeleteQuery - Query: " + _query + " \nException: " + x.StackTrace.ToString(), ServiceConfiguration.TraceSwitches.General);
                        iResult = 0;
                        return iResult;
                    }

                }
            }
        }

        /// <summary>
        /// Executes the supplied SQL and returns the number of modified rows
        /// </summary>
        /// <param name="_query"></param>
        /// <param name="sqlParameter"></param>
        /// <returns></returns>
        public int executeDeleteQueryNoTrans(string _query,
                              List<SqlParameter> sqlParameter
                             )
        {
            int iResult = 0;

            // ensure we are connected
            this.openConnection();
            // No transaction: the delete takes effect as it runs; a failure is logged and returned
            // as 0.
            using (SqlCommand sqlCommand = oConnection.CreateCommand())
            {
                try
                {
                    sqlCommand.CommandType = CommandType.Text;
                    sqlCommand.Connection = oConnection;
                    sqlCommand.CommandText = _query;
                    sqlCommand.CommandTimeout = commandTimeout;
                    if (sqlParameter != null)
                    {
                        sqlCommand.Parameters.AddRange(sqlParameter.ToArray());
                    }
                    iResult = sqlCommand.ExecuteNonQuery();

                    // return the number of rows affected
                    return iResult;
                }
                catch (System.Exception x)
                {
                    Logger.Log.WriteTrace(TraceLevel.Error, "Error - Connection.executeDeleteQuery - Query: " + _query + " \nException: " + x.StackTrace.ToString(), ServiceConfiguration.TraceSwitches.General);
                    iResult = 0;
                    return iResult;
                }

            }
        }

        /// <summary>
        /// Executes the supplied SQL and returns the number of modified rows
        /// </summary>
        /// <param name="Sql"></param>
        /// <returns></returns>
        public int executeNonQuery(string Sql)
        {

            int iResult = 0;

            // ensure we are connected
            this.openConnection();
            // The full SQL text is traced at Verbose level before it runs.
            Logger.Log.WriteTrace(TraceLevel.Verbose, Sql, ServiceConfiguration.TraceSwitches.General);
            using (SqlCommand sqlCommand = oConnection.CreateCommand())
            {
                try
                {
                    sqlCommand.CommandType = CommandType.Text;
                    sqlCommand.Connection = oConnection;
                    sqlCommand.CommandTimeout = commandTimeout;
                    sqlCommand.CommandText = Sql;
                    iResult = sqlCommand.ExecuteNonQuery();
                    // return the number of rows affected
                    return iResult;
                }
                catch (System.Exception x)
                {
                    Logger.Log.WriteTrace(TraceLevel.Error, "Error - Connection.executeNonQuery - Query: " + Sql + " \nException: " + x.Message, ServiceConfiguration.TraceSwitches.General);
                    // Failure here returns -1 rather than 0. ExecuteNonQuery itself also returns
                    // -1 for statements that report no row count, such as CREATE, so -1 alone does
                    // not prove failure.
                    iResult = -1;
                    return iResult;
                }

            }
        }

        /// <summary>
        /// Executes the supplied SQL(non query, ie:  Insert, Delete, Update, and CREATE, ALTER statements)
        /// </summary>
        /// <param name="Sql"></param>
        /// <returns></returns>
        public int executeNonQueryTranaction(string Sql)
        {
            int iResult = 0;

            // ensure we are connected
            this.openConnection();
            // Wraps the statement in a local transaction; the SQL text is passed without
            // parameters.
            using (SqlTransaction oTransaction = oConnection.BeginTransaction())
            {
                using (SqlCommand sqlCommand = oConnection.CreateCommand())
                {
                    try
                    {
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.Connection = oConnection;
                        sqlCommand.CommandTimeout = commandTimeout;
                        sqlCommand.Transaction = oTransaction;
                        sqlCommand.CommandText = Sql;
                        iResult = sqlCommand.ExecuteNonQuery();
                        // The commit happens only after ExecuteNonQuery returns normally.
                        oTransaction.Commit();
                        return iResult;
                    }
                    catch (System.Exception x)
                    {
                        Logger.Log.WriteTrace(TraceLevel.Error, "Error - Connection.executeNonQuery - Query: " + Sql + " \nException: " + x.Message, ServiceConfiguration.TraceSwitches.General);
                        // The catch does not call Rollback; the uncommitted transaction is rolled
                        // back when the using block disposes it, and 0 is returned.
                        iResult = 0;
                        return iResult;
                    }

                }
            }
        }

        /// <summary>
        /// Executes the supplied SQL(non query, ie:  Insert, Delete, Update, and CREATE, ALTER statements)
        /// </summary>
        /// <param name="Sql"></param>
        /// <param name="sqlParameters"></param>
        /// <returns></returns>
        public int executeNonQueryTranaction(string Sql, List<SqlParameter> sqlParameters)
        {
            // Parameterised form of the overload above, with the same commit-on-success,
            // dispose-on-failure behaviour.
            int iResult = 0;

            // ensure we are connected
            this.openConnection();
            using (SqlTransaction oTransaction = oConnection.BeginTransaction())
            {
                using (SqlCommand sqlCommand = oConnection.CreateCommand())
                {
                    try
                    {
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.Connection = oConnection;
                        sqlCommand.Transaction = oTransaction;
                        sqlCommand.CommandTimeout = commandTimeout;
                        sqlCommand.CommandText = Sql;
                        if (sqlParameters != null)
                        {
                            sqlCommand.Parameters.AddRange(sqlParameters.ToArray());
                        }
                        iResult = sqlCommand.ExecuteNonQuery();
                        oTransaction.Commit();
                        return iResult;
                    }
                    catch (System.Exception x)
                    {
                        Logger.Log.WriteTrace(TraceLevel.Error, "Error - Connection.executeNonQuery - Query: " + Sql + " \nException: " + x.Message, ServiceConfiguration.TraceSwitches.General);
                        iResult = 0;
                        return iResult;
                    }
                }
            }
        }
        #endregion


        #region PrivacySteward DB Functions
        /// <summary>
        /// Returns the stored token, refresh token and expiry for userId within the current farm.
        /// When no row matches, or a failure occurs before the first row is read, the result has
        /// UserId 0 and UserTokens null, so callers must check UserTokens before use.
        /// </summary>
        public UserTokenInfo GetUserTokenFromDb(int userId)
        {
            // The farm id is turned into text and parsed back into a Guid below; these lines are
            // outside the try, so an unparsable value throws to the caller.
            string FarmIDStr = SharePointHelper.FarmId.ToString();

            UserTokenInfo tokenInfo = new UserTokenInfo();
            Dictionary<string, object> adoHshParms = new Dictionary<string, object>();
            adoHshParms.Add("@USERID", userId);
            adoHshParms.Add("@FARMGUID", new Guid(FarmIDStr));

            Logger.Log.WriteTrace(System.Diagnostics.TraceLevel.Verbose, String.Format("Getting Token information for user: {0}", userId), ServiceConfiguration.TraceSwitches.General);
            SqlDataReader rdr = null;
            try
            {
                // Joins cpPiiUser and xcUser on UserId, filtered by farm and user; the values are
                // bound as @FARMGUID and @USERID parameters, not spliced into the text.
                rdr = this.GetDatareaderWParms("SELECT ComplianceToken, ComplianceRefreshToken, ComplianceExpiry, UserName " +
                                                "FROM cpPiiUser pu, xcUser cu " +
                                                "WHERE pu.UserId = cu.UserId AND pu.FARMGUID = @FARMGUID " +
                                                "AND cu.UserId = @USERID", adoHshParms);
                // If several rows match, each one overwrites tokenInfo, so the last row read wins.
                while (rdr.Read())
                {
                    // The expiry column is read as text and parsed with DateTime.Parse; a NULL
                    // column becomes an empty string, which Parse rejects, so the catch logs a
                    // warning and the method returns what tokenInfo held before that row.
                    tokenInfo = new UserTokenInfo()
                    {
                        UserId = userId,
                        UserTokens = new TokenInfo()
                        {
                            Token = rdr["ComplianceToken"].ToString(),
                            RefreshToken = rdr["ComplianceRefreshToken"].ToString(),
                            ExpiryDate = DateTime.Parse(rdr["ComplianceExpiry"].ToString())
                        }
                    };
                }
                rdr.Close();
            }
            catch (System.Exception e)
            {
                // Failures are logged at Warning level rather than Error and are not rethrown.
                Logger.Log.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Problem encountered getting User Token From Db - " + e.ToString(), ServiceConfiguration.TraceSwitches.General);
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                }
            }
            return tokenInfo;
        }
        #endregion
    }

    /// <summary>
    /// Mutable holder with no logic. Identifiers are strings except listitemID, which is a Guid,
    /// and isAttachment is an int rather than a bool.
    /// </summary>
    public class PIIBatchItem
    {

        public string farmguid { get; set; }
        public string siteguid { get; set; }
        public string webguid { get; set; }
        public string listguid { get; set; }
        public Guid listitemID { get; set; }
        public string SubmissionId { get; set; }
        public string DocSubmissionId { get; set; }
        public string DocId { get; set; }
        public string ProfileId { get; set; }
        public string UserId { get; set; }
        public string SubmissionType { get; set; }
        public string filename { get; set; }
        public int listItemNo { get; set; }
        public string URL { get; set; }
        public int isAttachment { get; set; }
        public string CreatedBy { get; set; }
        public string LastModifiedBy { get; set; }
        /// <summary>
        /// Holds DateTime.MinValue until a value is assigned.
        /// </summary>
        public DateTime TimeLastModified { get; set; }
        public string submitStatus { get; set; }
        public string jobStatus { get; set; }
        public string Reason { get; set; }
        public int nextSubItemNo { get; set; }
        public string txtData { get; set; }
        public bool ReSubmittedItem { get; set; }
        /// <summary>
        /// Null until assigned; nothing here allocates the array.
        /// </summary>
        public byte[] UploadFileBytes { get; set; }
    }

    /// <summary>
    /// Holds one file's identifiers together with its raw content.
    /// </summary>
    public class FileParameters
    {
        public string FileId { get; set; }
        public string FileName { get; set; }
        public string Workflow { get; set; }
        public string ProfileId { get; set; }
        public string JobId { get; set; }
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public byte[] fileBytes { get; set; }
    }

    /// <summary>
    /// Pairs a file id with its job id and a status string.
    /// </summary>
    public class FileResults
    {
        public string FileId { get; set; }
        public string JobId { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Holds a job id and one message.
    /// </summary>
    public class TaskAuditResult
    {
        public string JobId { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// A name and value pair, both strings and both null until set.
    /// </summary>
    public class AppSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Result type of GetUserTokenFromDb; UserTokens is null when no token row was read.
    /// </summary>
    public class UserTokenInfo
    {
        public int UserId { get; set; }
        public TokenInfo UserTokens { get; set; }
    }

    /// <summary>
    /// Holds a token pair and its expiry; the constructor fills every member so that none starts as
    /// null.
    /// </summary>
    public class TokenInfo
    {
        public string Token { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpiryDate { get; set; }
        public string errmsg { get; set; }
        /// <summary>
        /// Defaults the expiry to the current local time and the strings to empty, so a new
        /// instance looks like a blank token that expires now.
        /// </summary>
        public TokenInfo()
        {
            ExpiryDate = DateTime.Now;
            Token = string.Empty;
            RefreshToken = string.Empty;
            errmsg = String.Empty;
        }
    }
    /// <summary>
    /// Describes one site collection: its URL, name, Guid and an IsOneDriveSite flag.
    /// </summary>
    public class SiteCollectionDetails
    {
        public string SiteUrl { get; set; }
        public string SiteName { get; set; }
        public Guid SiteGuid { get; set; }
        public bool IsOneDriveSite { get; set; }
    }
    /// <summary>
    /// With DataContract, DataContractSerializer writes only members marked DataMember; all six
    /// properties here are marked, so a new property also needs the attribute to be serialized.
    /// </summary>
    [DataContract]
    public class JobResultInfo
    {
        [DataMember]
        public string JobID { get; set; }
        [DataMember]
        public int FilesUploaded { get; set; }
        [DataMember]
        public int FilesProcessed { get; set; }
        [DataMember]
        public int FilesQueued { get; set; }
        [DataMember]
        public int ExecutionTime { get; set; }
        /// <summary>
        /// Null until assigned; nothing in the class creates the list.
        /// </summary>
        [DataMember]
        public List<string> FileResults { get; set; }
    }
    #region Classes for SubQuestion Functionality
    /// <summary>
    /// Plain holder for a sub-question's id, title, description, weight and visibility.
    /// </summary>
    public class SubQuestionDto
    {
        public int SubQuestionId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Weight { get; set; }
        public int Visibility { get; set; }
    }
    /// <summary>
    /// Holds the ids and text of one regular-expression entry together with its name.
    /// </summary>
    public class ModelRegEx
    {
        public int ModelRegexId { get; set; }
        public int RegexId { get; set; }
        public int SearchTermId { get; set; }
        public string Name { get; set; }
        public string RegularExpression { get; set; }
    }
    public class SubQuestionResponseDto
    {
        public SubQuestionDto SubQuestion { get; set; }
        public ModelRegEx ModelRegex { get; set; }
        /// <summary>
        /// Creates both nested objects, so a new instance never has a null SubQuestion or
        /// ModelRegex.
        /// </summary>
        public SubQuestionResponseDto()
        {
            SubQuestion = new SubQuestionDto();
            ModelRegex = new ModelRegEx();
        }
    }
    /// <summary>
    /// Holds a Guid id and a name; JobScanResult.SearchTerms is a list of int instead.
    /// </summary>
    public class SearchTerms
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
    #endregion
    /// <summary>
    /// Carries the same counters as JobResultInfo plus the raw JSON text and typed per-file
    /// results, without the data contract attributes.
    /// </summary>
    public class JobSummaryInfo
    {
        public string JobID { get; set; }
        public int FilesUploaded { get; set; }
        public int FilesProcessed { get; set; }
        public int FilesQueued { get; set; }
        public int ExecutionTime { get; set; }
        public string JsonResult { get; set; }
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public List<JobScanResult> FilesResults { get; set; }

    }

    /// <summary>
    /// Identifies a submission by its ids and type, with the number of documents submitted.
    /// </summary>
    public class PendingSubmissions
    {
        public string SubmissionId { get; set; }
        public string UserId { get; set; }
        public string RuleId { get; set; }
        public string subType { get; set; }
        public int TotalDocsSubmitted { get; set; }
    }

    /// <summary>
    /// One file's outcome in a job scan: status, severity, a weight and the search term ids.
    /// </summary>
    public class JobScanResult
    {
        public string FileId { get; set; }
        public string FileName { get; set; }
        public string Status { get; set; }
        public string SeverityLevel { get; set; }

        public int WeightNumber { get; set; }
        public List<int> SearchTerms { get; set; }
    }

    /// <summary>
    /// Links a document record to its submission and return ids with a severity level.
    /// </summary>
    public class JobFileReview
    {
        public string cpDocPiiSubmissionID { get; set; }
        public string cpDocPiiID { get; set; }
        public string cpDocPiiReturnId { get; set; }
        public string SeverityLevel { get; set; }
    }

    /// <summary>
    /// Holds the three ids that identify an actioned document and its submissions.
    /// </summary>
    public class DocumentsActioned
    {
        public string cpDocPiiID { get; set; }
        public string cpDocPiiSubmissionId { get; set; }
        public string cpPiiSubmissionId { get; set; }
    }

    /// <summary>
    /// Every member is a string, including ListItemNo and Attachment, which PIIBatchItem holds as
    /// int.
    /// </summary>
    public class PendingFileSubmissions
    {
        public string SubmissionId { get; set; }
        public string UserId { get; set; }
        public string RuleId { get; set; }
        public string subType { get; set; }
        public string DocSubmissionId { get; set; }
        public string Status { get; set; }
        public string SITEGUID { get; set; }
        public string WEBGUID { get; set; }
        public string LISTGUID { get; set; }
        public string ListItemNo { get; set; }
        public string Attachment { get; set; }
    }

    /// <summary>
    /// Extends the JobSummaryInfo counters with FilesInProcess, SubFilesProcessed and an
    /// ErrorMessage; FilesResults is null until assigned.
    /// </summary>
    public class FileSummaryInfo
    {
        public string JobID { get; set; }
        public int FilesUploaded { get; set; }
        public int FilesProcessed { get; set; }
        public int FilesInProcess { get; set; }
        public int FilesQueued { get; set; }
        public int SubFilesProcessed { get; set; }
        public int ExecutionTime { get; set; }
        public string JsonResult { get; set; }
        public string ErrorMessage { get; set; }
        public List<FileScanResult> FilesResults { get; set; }

    }
}
