/*
 * Loads named SQL statements from XML, first from resources embedded in this assembly and
 * otherwise from disk, and caches them per file; it then fills parameter values into the text and
 * runs the result over SqlConnections kept under names the caller chooses. A caller opens a
 * connection under a name and may begin a transaction under the same name. Every ExecuteSQL,
 * GetDatareader and GetDataTable overload then looks up that connection and attaches any pending
 * transaction. GetDataTable keeps its SqlDataAdapter under the table name so UpdateDataTable can
 * write edits back later. Timing traces pair WriteSQL, which stamps startExecution, with
 * WriteEndTime, which reports and clears it. Connections, transactions, adapters and the timing
 * stamp belong to the instance, while the command timeout and trace switch are static.
 */
using System;
using System.IO;
using System.Configuration;
using System.Security.Cryptography;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Security.Principal;
using System.Reflection;
using System.Diagnostics;
using System.Web;

using Belvovan.CPCommon;
using galsaRio.Logic;

namespace Belvovan.Datalayer
{
    /// <summary>
    /// Summary description for DatalayerException.
    /// </summary>
    public class DatalayerException : Exception
    {
        /// <summary>
        /// Thrown for the layer's own failures: a missing file or statement, an unknown or busy
        /// connection, or a wrong transaction state; the catch blocks below rethrow driver
        /// exceptions such as SqlException without wrapping them.
        /// </summary>
        public DatalayerException()
            : base() { }
        public DatalayerException(string msg)
            : base(msg) { }
        public DatalayerException(string msg, Exception e)
            : base(msg, e) { }
    }
    #region xcDataManager
    /// <summary>
    /// Data manager
    /// </summary>
    public class xcDataManager
    {
        #region members
        /// <summary>
        /// Folder holding the SQL XML files; getDefaultPath writes a normalised value back here,
        /// ending in a backslash and falling back to App_Data\ when null or empty.
        /// </summary>
        public string DefaultPath { get; set; }
        /// <summary>
        /// The outer key is the name readFile stores a file under, and the inner map goes from each
        /// STATEMENT ID to its SQL text; getSQL only finds a loaded file again if that stored name
        /// equals the name it was asked for.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> m_SQLStore = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// File name used by the getSQL(sqlID) overload.
        /// </summary>
        private string m_defaultFile = "SQL";
        /// <summary>
        /// Keyed by the caller's connection name; m_Transactions uses the same names, so
        /// CloseConnection and CloseAll clear both together.
        /// </summary>
        private Dictionary<string, IDbConnection> m_Connections = new Dictionary<string, IDbConnection>();
        private Dictionary<string, IDbTransaction> m_Transactions = new Dictionary<string, IDbTransaction>();
        /// <summary>
        /// Adapters kept by DataTable name for UpdateDataTable; CopyAdapters hands the same
        /// dictionary object to another instance.
        /// </summary>
        internal Dictionary<string, IDbDataAdapter> m_Adapters = new Dictionary<string, IDbDataAdapter>();

        /// <summary>
        /// Static switch passed to every LoggingUtil.WriteTrace call in this class.
        /// </summary>
        public static TraceSwitch DataSwitch = new TraceSwitch("DataTiming", "Data layer switch");
        /// <summary>
        /// DateTime.MinValue means no timing is in progress; WriteSQL or UpdateDataTable set it,
        /// and WriteEndTime reports the elapsed time and resets it.
        /// </summary>
        public DateTime startExecution = DateTime.MinValue;
        /// <summary>
        /// Static, so every instance shares it; any value of zero or less makes the CommandTimeout
        /// getter read the setting again.
        /// </summary>
        private static int commandTimeout = 0;
        #endregion
        #region get/set

        public Dictionary<string, Dictionary<string, string>> SQLStore
        {
            get { return m_SQLStore; }
            set { m_SQLStore = value; }
        }

        public string defaultFile
        {
            get { return m_defaultFile; }
            set { m_defaultFile = value; }
        }
        #endregion
        /// <summary>
        /// Reads COMMANDTIMEOUT lazily and caches it: "30" gives 30, a value that won't parse gives
        /// 60, and an empty setting leaves 0, which is returned and looked up again on the next
        /// get. A value of zero or less set through the setter also triggers a new lookup on the
        /// next get.
        /// </summary>
        public static int CommandTimeout
        {
            get
            {
                if (commandTimeout <= 0)
                {
                    string timeoutSetting = xcDataManager.getAppSettings("COMMANDTIMEOUT");
                    if (timeoutSetting != "")
                    {
                        try { commandTimeout = int.Parse(timeoutSetting); }
                        catch { commandTimeout = 60; }
                    }
                }
                return commandTimeout;
            }
            set { commandTimeout = value; }
        }

        /// <summary>
        /// The parameterless constructor below leaves DefaultPath null, which getDefaultPath turns
        /// into App_Data\.
        /// </summary>
        public xcDataManager(string defPath)
        {
            DefaultPath = defPath;
        }

        public xcDataManager() { }




        #region file

        /// <summary>
        /// Each STATEMENT element must carry ID and SQL attributes. A missing attribute fails when
        /// its Value is read, and a repeated ID makes Dictionary.Add throw. Loading a name that is
        /// already cached replaces its statements, so calling this again refreshes a file.
        /// </summary>
        public virtual void readFile(string filePath)
        {
            WriteTrace(TraceLevel.Verbose, "User: " + WindowsIdentity.GetCurrent().Name + " reading file " + filePath);
            string fileName = filePath;
            // fileName is passed by ref and ReadEmbeddedFile overwrites it with the name
            // GetFileNameFromPath derives; that derived name, not filePath, becomes the m_SQLStore
            // key.
            XmlDocument xmlFile = ReadEmbeddedFile(filePath, ref fileName);
            if (xmlFile == null)
            {
                // Only reached when no embedded resource was loaded; ReadXMLFile also gets
                // fileName by ref, so the key it leaves there is what gets stored.
                xmlFile = CoreCommon.ReadXMLFile(filePath, ref fileName);
            }
            if (xmlFile != null)
            {
                string configFile = xmlFile.BaseURI;
                XmlNodeList lstQuery = xmlFile.GetElementsByTagName("STATEMENT");
                Dictionary<string, string> hashSQL = new Dictionary<string, string>();
                //load values
                foreach (XmlNode node in lstQuery)
                {
                    hashSQL.Add(node.Attributes["ID"].Value, node.Attributes["SQL"].Value);
                }
                // store info
                if (m_SQLStore.ContainsKey(fileName))
                {
                    m_SQLStore.Remove(fileName);
                }
                m_SQLStore.Add(fileName, hashSQL);
            }
            else
            {
                // Raised when neither the embedded resource nor the disk file yields a document.
                throw new DatalayerException("File " + filePath + " does not exist");
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the READSQLFROMPATH flag is set or the resource
        /// can't be loaded, which tells readFile to try disk. If FileName comes back as SQL, the
        /// resource looked up is Belvovan.Datalayer.SQL.xml. A missing resource makes
        /// GetManifestResourceStream return null, the StreamReader constructor then throws, and the
        /// catch turns that into a logged warning and null.
        /// </summary>
        public XmlDocument ReadEmbeddedFile(string FilePath, ref string FileName)
        {
            XmlDocument doc = null;

            // When SNames.IsTrue reports this flag as set, embedded resources are skipped entirely
            // and readFile always reads from disk.
            if (SNames.IsTrue("READSQLFROMPATH"))
            {
                return null;
            }

            StreamReader reader = null;
            try
            {
                // FileName is assigned before anything here can fail, so the caller keeps the
                // derived name even when null is returned.
                FileName = CoreCommon.GetFileNameFromPath(FilePath);
                string embeddedFile = "Belvovan.Datalayer." + FileName + ".xml";
                reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedFile));
                doc = new XmlDocument();
                // The document is loaded from the reader's underlying stream; the finally block
                // closes the StreamReader and with it that stream.
                using (XmlReader xmlReader = XmlReader.Create(reader.BaseStream))
                {
                    doc.Load(xmlReader);
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Embedded file " + FileName + "cannot be read: " + ex.ToString(), DataSwitch);
                return null;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return doc;
        }
        /// <summary>
        /// Gets path + fileName .xml
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public virtual string getDefaultPath(string fileName)
        {
            string sPath = "";
            sPath = DefaultPath;
            if (String.IsNullOrEmpty(sPath))
            {
                sPath = "App_Data\\";
            }
            if (!sPath.EndsWith("\\"))
            {
                sPath += "\\";
            }
            DefaultPath = sPath;
            return sPath + fileName + ".xml";
        }

        #endregion
        #region SQL
        /// <summary>
        /// Get SQL string without parameters
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="sqlID"></param>
        /// <returns></returns>
        public string getSQL(string fileName, string sqlID)
        {
            return getSQL(fileName, sqlID, null);
        }
        /// <summary>
        /// Get the right SQL string based on the 
        /// </summary>
        /// <param name="fileName">The file (SQL) Name we need to look in</param>
        /// <param name="sqlID">The ID fo the SQL query we need</param>
        /// <param name="hshParm">The values needed replace in the sql string</param>
        /// <returns>Retrun the sql Query</returns>
        public string getSQL(string fileName, string sqlID, Dictionary<string, object> hshParm)
        {
            string sSQL = null;
            Dictionary<string, string> hshStatements; 
            if (!m_SQLStore.ContainsKey(fileName))
            {
                // get path and put it into the configuration file
                string full_path = getDefaultPath(fileName);
                // load XML
                readFile(full_path);
            }

            //retrieve statements
            hshStatements = null;
            if (m_SQLStore.ContainsKey(fileName))
            {
                hshStatements = m_SQLStore[fileName];
            }
            else
            {
                throw new DatalayerException("SQL statement " + sqlID + " has not been found in " + fileName);
            }
            // find query
            if (hshStatements.ContainsKey(sqlID))
            {
                sSQL = hshStatements[sqlID];
            }
            else
            {
                throw new DatalayerException("SQL statement " + sqlID + " has not been found in " + fileName);
            }
            return getParamSQL(sSQL, hshParm); 
        }
        /// <summary>
        /// The "u" format yields yyyy-MM-dd HH:mm:ssZ with no time-zone conversion; taking the
        /// first 19 characters drops the trailing Z.
        /// </summary>
        public static string xcDate2String(DateTime dt)
        {
            return String.Format("{0:u}", dt).Substring(0, 19);
        }

        public string getParamSQL(string sSQL, Dictionary<string, object> hshParm)
        {
            string sValue = "";
            if (hshParm != null)
            {
                // let's check if there values
                List<string> sortedKeys = new List<string>(hshParm.Keys);
                sortedKeys.Sort((a, b) => b.Length.CompareTo(a.Length));
                foreach (string sMember in sortedKeys)
                {
                    // The listed keys and any key starting with @@ are inserted exactly as given,
                    // with no quote doubling. Every other value is formatted by type: DateTime
                    // through xcDate2String, null as an empty string, anything else by ToString
                    // with its quotes escaped.
                    if (sMember != "@PEOPLELIST" && sMember != "@USER_LIST" && sMember != "@SCHEDULESTATUS" && sMember != "@SITELIST" && sMember != "@QuarantineScope" && sMember != "@ReclassifyDocPiiSubmissionId" && !sMember.StartsWith("@@"))
                    {

                        if (hshParm[sMember] is DateTime)
                        {
                            sValue = xcDate2String((DateTime)hshParm[sMember]);
                        }
                        else
                                if (hshParm[sMember] == null)
                        {
                            sValue = "";
                        }
                        else
                        {
                            // Existing '' pairs are parked under a placeholder so they aren't
                            // doubled again: O'Brien becomes O''Brien, while O''Brien stays
                            // O''Brien.
                            sValue = hshParm[sMember].ToString().Replace("''", "&twoquotes").Replace("'", "''").Replace("&twoquotes", "''");
                        }

                    }
                    else
                    {//PEOPLELIST OR USER_LIST , it means we have already added the necessary single quotes before. So, do not replace quotes
                        sValue = (hshParm[sMember] == null) ? "" : hshParm[sMember].ToString();
                    }
                    // get SQL string and replace the parameter by the value
                    if (sValue == "@@NULL@@")
                    {
                        // remove the quotes
                        sSQL = sSQL.Replace("'" + sMember + "'", "NULL").Replace(sMember, "NULL");
                    }
                    else
                    {
                        // replace query with the right parameter
                        sSQL = sSQL.Replace(sMember, sValue);
                    }
                }
            }
            return sSQL;
        }
        #endregion
        #region overload using default file

        /// <summary>
        /// Looks the statement up in m_defaultFile with no parameter substitution.
        /// </summary>
        public string getSQL(string sqlID)
        {
            return getSQL(m_defaultFile, sqlID);
        }

        /// <summary>
        /// Same as OpenSQLConnection, but the connection object isn't returned.
        /// </summary>
        public void OpenConnection(string name, string connectionString)
        {
            OpenSQLConnection(name, connectionString);
        }

        /// <summary>
        /// True only for a registered connection that is open; a missing name gives false unless
        /// throwException is set, a closed one gives false, and a busy one throws.
        /// </summary>
        public bool GetConnection(string name, bool throwException = false)
        {
            return GetSQLConnection(name, throwException) != null;
        }
        #endregion
        #region connection

        /// <summary>
        /// When the name is already registered, connectionString is ignored and the stored
        /// connection is reused: it is returned if open, reopened if closed, and rejected if
        /// connecting, executing or fetching. A new name opens a connection and registers it. Any
        /// other state, such as Broken, falls through to the final return unchanged.
        /// </summary>
        public SqlConnection OpenSQLConnection(string name, string connectionString)
        {
            SqlConnection conn;
            if (m_Connections.ContainsKey(name))
            {
                conn = (SqlConnection)m_Connections[name];
                if (conn == null)
                {
                    conn = new SqlConnection(connectionString);
                    conn.Open();
                    return conn;
                }
                else
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        return conn;
                    }
                    if (conn.State == ConnectionState.Closed)
                    {
                        // Reopens with the connection string the connection was first created
                        // with.
                        conn.Open();
                        return conn;
                    }
                    if (conn.State == ConnectionState.Connecting || conn.State == ConnectionState.Executing || conn.State == ConnectionState.Fetching)
                    {
                        throw new DatalayerException("Connection " + name + " is busy and not available");
                    }
                }
            }
            else
            {
                conn = new SqlConnection(connectionString);
                conn.Open();
                m_Connections.Add(name, conn);
                return conn;
            }
            return conn;
        }
        /// <summary>
        /// The throwing lookup used by every executor, so an unknown name fails with
        /// DatalayerException before a command is built; a registered but closed connection still
        /// yields null.
        /// </summary>
        private SqlConnection getConnection(string name)
        {
            return GetSQLConnection(name, true);
        }

        /// <summary>
        /// Returns the connection only when it is open. A busy connection always throws. A missing
        /// name throws only when throwException is set, and every other case returns null.
        /// </summary>
        public SqlConnection GetSQLConnection(string name, bool throwException)
        {
            SqlConnection conn;
            if (m_Connections.ContainsKey(name))
            {
                conn = (SqlConnection)m_Connections[name];
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        return conn;
                    }
                    if (conn.State == ConnectionState.Connecting || conn.State == ConnectionState.Executing || conn.State == ConnectionState.Fetching)
                    {
                        throw new DatalayerException("Connection " + name + " is busy and not available");
                    }
                }
            }
            else
            {
                if (throwException)
                {
                    throw new DatalayerException("Connection " + name + " is not available");
                }
            }
            return null;
        }

        /// <summary>
        /// Only an open connection is closed here; a registered connection that is closed is left
        /// registered.
        /// </summary>
        public void CloseConnectionIfExists(string connName)
        {
            if (GetSQLConnection(connName, false) != null)
            {
                CloseConnection(connName);
            }
        }

        /// <summary>
        /// Closes the connection and forgets its transaction entry without calling Commit or
        /// Rollback on it. An unknown name throws, and a name registered with a null connection is
        /// left as it is.
        /// </summary>
        public void CloseConnection(string connName)
        {
            if (m_Connections.ContainsKey(connName))
            {
                SqlConnection conn = (SqlConnection)m_Connections[connName];
                if (conn != null)
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                    m_Connections.Remove(connName);
                    if (m_Transactions.ContainsKey(connName))
                    {
                        m_Transactions.Remove(connName);
                    }
                }
            }
            else
            {
                throw new DatalayerException("Connection " + connName + " is not available");
            }
        }
        /// <summary>
        /// Closes every registered connection and clears connections and transactions; m_Adapters
        /// is kept.
        /// </summary>
        public void CloseAll()
        {
            foreach (SqlConnection conn in m_Connections.Values)
            {
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            m_Connections.Clear();
            m_Transactions.Clear();
        }
        #endregion
        #region Execute SQL

        /// <summary>
        /// The SQL text is run as given, with no SqlParameters; with returnRecordId set, the new
        /// identity is returned instead of the row count.
        /// </summary>
        public int ExecuteSQL(string connName, string sSQL, bool returnRecordId)
        {
            return ExecuteSQLWParams(connName, sSQL, null, returnRecordId);
        }

        public int ExecuteSQL(string connName, string sSQL)
        {
            return ExecuteSQLWParams(connName, sSQL, null);
        }

        /// <summary>
        /// The file-based overloads fill the parameters into the text through getSQL, so the
        /// executed command carries no SqlParameters.
        /// </summary>
        public int ExecuteSQL(string connName, string fileName, string sqlID)
        {
            return ExecuteSQL(connName, getSQL(fileName, sqlID));
        }
        public int ExecuteSQL(string connName, string fileName, string sqlID, Dictionary<string, object> hshParm)
        {
            return ExecuteSQL(connName, getSQL(fileName, sqlID, hshParm));
        }

        public int ExecuteSQL(string connName, string fileName, string sqlID, Dictionary<string, object> hshParm, bool returnRecordId)
        {
            return ExecuteSQL(connName, getSQL(fileName, sqlID, hshParm), returnRecordId);
        }

        // Added new parameter returnRecordId.  If true, will return recordID of newly entered record
        public int ExecuteSQLWParams(string connName, string sSQL, Dictionary<string, object> hshParm, bool returnRecordId)
        {
            int numUpdated = 0;
            if ((returnRecordId == true) && (sSQL.ToUpper().IndexOf("@@IDENTITY") < 0))
            {
                // Append for all insert statements, strictly speaking, this should only apply to Insert statement (not Update), and there can only be one @@Identity call in a statement
                sSQL = sSQL.Trim() + "; SELECT @@IDENTITY AS 'Identity';";
            }

            SqlCommand cmd = new SqlCommand(sSQL, getConnection(connName));
            if (hshParm != null)
            {
                SetSQLParameters(cmd, hshParm);
            }
            // The static timeout is applied to each command; 0 lets the command run with no time
            // limit.
            cmd.CommandTimeout = CommandTimeout;
            // A command on a connection that has a pending SqlTransaction must have that
            // transaction set or ADO.NET refuses to run it, so every executor attaches the
            // transaction stored under the same name.
            if (m_Transactions.ContainsKey(connName))
            {
                cmd.Transaction = (SqlTransaction)m_Transactions[connName];
            }
            // Stamps startExecution; only the SqlException path below calls WriteEndTime, so after
            // success the stamp waits for a later WriteEndTime.
            WriteSQL(sSQL, hshParm, "ExecuteSQL");
            try
            {
                if (returnRecordId == true)
                {
                    object result = cmd.ExecuteScalar();
                    //If result is cast into decimal, we need to convert to int. If it is already int (Not sure if ExecuteScalar could return int), then no convert
                    if (result is Decimal)
                    {
                        numUpdated = Convert.ToInt32(result);
                    }
                    else if (result is Int32)
                    {
                        numUpdated = Convert.ToInt32(result);
                    }
                }
                else
                {
                    numUpdated = cmd.ExecuteNonQuery();
                }
            }
            catch (SqlException)
            {
                // Logs the elapsed time before rethrowing; throw; keeps the original stack trace.
                WriteEndTime();
                throw;
            }
            return numUpdated;
        }
        /// <summary>
        /// Lets the caller choose CommandType, for example StoredProcedure with the procedure name
        /// as sSQL. Values are sent only as SqlParameters, and this path writes no trace.
        /// </summary>
        public int ExecuteSQLWParams(string connName, string sSQL, Dictionary<string, object> hshParm, CommandType type)
        {
            int rv = 0;
            try
            {
                SqlCommand cmd = new SqlCommand(sSQL, getConnection(connName));
                cmd.CommandType = type;
                if (hshParm != null)
                {
                    SetSQLParameters(cmd, hshParm);
                }
                cmd.CommandTimeout = CommandTimeout;
                if (m_Transactions.ContainsKey(connName))
                {
                    cmd.Transaction = (SqlTransaction)m_Transactions[connName];
                }
                rv = cmd.ExecuteNonQuery();
            }
            catch
            {
                throw;
            }
            return rv;
        }

        public int ExecuteSQLWParams(string connName, string sSQL, Dictionary<string, object> hshParm)
        {
            return ExecuteSQLWParams(connName, sSQL, hshParm, false);
        }

        /// <summary>
        /// The statement text is loaded without substitution, so its placeholders stay for the
        /// SqlParameters; dictionary keys must match them exactly, @ included.
        /// </summary>
        public int ExecuteSQLWParams(string connName, string fileName, string sqlID, Dictionary<string, object> hshParm)
        {
            return ExecuteSQLWParams(connName, getSQL(fileName, sqlID), hshParm);
        }

        /// <summary>
        /// Allows the use of byte array parameters (and only byte array parameters) in addition
        /// to the standard set of database values allowed in ExecuteSQLWParams.
        /// </summary>
        /// <param name="connName"></param>
        /// <param name="fileName"></param>
        /// <param name="sqlID"></param>
        /// <param name="hshParm"></param>
        /// <returns></returns>
        public int ExecuteSQLWBlobs(string connName, string fileName, string sqlID, Dictionary<string, object> hshParm)
        {
            Dictionary<string, object> otherParms = new Dictionary<string, object>();
            Dictionary<string, object> blobParms = new Dictionary<string, object>();
            foreach (string sMember in hshParm.Keys)
            {
                object parmValue = hshParm[sMember];
                if (parmValue is byte[])
                {
                    blobParms.Add(sMember, parmValue);
                }
                else
                {
                    otherParms.Add(sMember, parmValue);
                }
            }

            SqlCommand cmd = new SqlCommand(getSQL(fileName, sqlID, otherParms), getConnection(connName));
            cmd.CommandTimeout = CommandTimeout;
            foreach (string sMember in blobParms.Keys)
            {
                byte[] value = (byte[])blobParms[sMember];
                SqlParameter parm = new SqlParameter("@" + sMember, SqlDbType.VarBinary, value.Length, ParameterDirection.Input, false, 0, 0, null,
                    DataRowVersion.Current, value);
                cmd.Parameters.Add(parm);
            }
            if (m_Transactions.ContainsKey(connName))
            {
                cmd.Transaction = (SqlTransaction)m_Transactions[connName];
            }
            // The full hshParm, blobs included, is traced, although only the non-blob values went
            // into the text.
            WriteSQL(cmd.CommandText, hshParm, "ExecuteSQLwParams");
            int numUpdated = cmd.ExecuteNonQuery();
            WriteEndTime();
            return numUpdated;
        }

        #endregion

        #region data reader
        #region version with parameters
        public CPSqlDataReader GetDatareaderWParms(string connName, string sSQL, Dictionary<string, object> hshParm)
        {
            return GetDatareaderWParms(connName, sSQL, hshParm, null);
        }

        /// <summary>
        /// Values are bound as SqlParameters and the reader is returned open on the named
        /// connection. On a plain SqlConnection it must be closed before another command runs on
        /// that connection, unless the connection string enables multiple active result sets.
        /// </summary>
        public CPSqlDataReader GetDatareaderWParms(string connName, string sSQL, Dictionary<string, object> hshParm, System.Nullable<CommandType> type)
        {
            try
            {
                WriteSQL(sSQL, hshParm, "GetDatareader");
                SqlCommand cmd = new SqlCommand(sSQL, getConnection(connName));
                if (type != null)
                {
                    // The CommandType is only overridden when one is given; otherwise the command
                    // stays Text.
                    cmd.CommandType = (CommandType)type;
                }
                if (hshParm != null)
                {
                    SetSQLParameters(cmd, hshParm);
                }
                cmd.CommandTimeout = CommandTimeout;
                if (m_Transactions.ContainsKey(connName))
                {
                    cmd.Transaction = (SqlTransaction)m_Transactions[connName];
                }
                return new CPSqlDataReader(cmd.ExecuteReader());
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Return the datareadr given a SQL String
        /// specific for searching by GUID Field
        /// Must set to Store as NULL and not GUID
        /// </summary>
        /// <param name="connName">The name of the Data Connection</param>
        /// <param name="sSQL">The SQL String</param>
        /// <param name="parameterName">The name of the GUID parameter</param>
        /// <param name="parameterValue">The GUID value</param>
        /// <returns>Returns the SQLLDataREader</returns>
        /// 
        public CPSqlDataReader GetDatareaderWParms(string connName, string sSQL, string parameterName, Guid parameterValue)
        {
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add(parameterName, parameterValue);
                WriteSQL(sSQL, hshParm, "GetDatareader");
                SqlCommand cmd = new SqlCommand(sSQL, getConnection(connName));
                if (hshParm != null)
                {
                    SqlParameter cmdParm = new SqlParameter(parameterName, SqlDbType.UniqueIdentifier);
                    cmdParm.Value = DBNull.Value;
                    if (parameterValue != Guid.Empty)
                    {
                        cmdParm.Value = parameterValue;
                    }
                    cmd.Parameters.Add(cmdParm);
                }
                cmd.CommandTimeout = CommandTimeout;
                if (m_Transactions.ContainsKey(connName))
                {
                    cmd.Transaction = (SqlTransaction)m_Transactions[connName];
                }
                return new CPSqlDataReader(cmd.ExecuteReader());
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region version with SQL directly

        /// <summary>
        /// Runs the text as it is: no substitution and no SqlParameters.
        /// </summary>
        public CPSqlDataReader GetDatareader(string connName, string sSQL)
        {
            return GetDatareaderWParms(connName, sSQL, null);
        }
        #endregion
        #region with default file name
        public CPSqlDataReader GetDatareader(string connName, string fileName, string sqlID)
        {
            return GetDatareader(connName, getSQL(fileName, sqlID));
        }
        /// <summary>
        /// Parameters are filled into the text by getSQL rather than sent as SqlParameters; a null
        /// dictionary just skips substitution.
        /// </summary>
        public CPSqlDataReader GetDatareader(string connName, string fileName, string sqlID, Dictionary<string, object> hshParm)
        {
            if (hshParm == null)
            {
                return GetDatareader(connName, getSQL(fileName, sqlID));
            }
            else
            {
                string sSQL = getSQL(fileName, sqlID, hshParm);
                return GetDatareader(connName, sSQL);
            }
        }
        #endregion
        #endregion

        #region Datatables

        /// <summary>
        /// The text is already substituted here; hshParm is passed on for tracing, and the overload
        /// below runs getParamSQL on it once more.
        /// </summary>
        public DataTable GetDataTable(string dtName, string connName, string fileName, string sqlID, Dictionary<string, object> hshParm)
        {
            string sSQL = getSQL(fileName, sqlID, hshParm);
            return GetDataTable(dtName, connName, sSQL, hshParm);
        }
        public DataTable GetDataTable(string dtName, string connName, string sSQL, Dictionary<string, object> hshParm = null)
        {
            return GetDataTable(dtName, connName, sSQL, hshParm, false);
        }

        /// <summary>
        /// executeWithSQLParms picks how values reach the server: false fills them into the text
        /// through getParamSQL, and true leaves the text alone and binds them as SqlParameters, in
        /// which case hshParm must not be null. After Fill, the adapter is kept under dtName,
        /// replacing any earlier one, for UpdateDataTable.
        /// </summary>
        public DataTable GetDataTable(string dtName, string connName, string sSQL, Dictionary<string, object> hshParm, bool executeWithSQLParms)
        {
            DataTable dt = new DataTable(dtName);
            try
            {
                WriteSQL(sSQL, hshParm, "GetDataTable");
                SqlConnection conn = getConnection(connName);
                string paramSQL = executeWithSQLParms ? sSQL : getParamSQL(sSQL, hshParm);
                using (SqlCommand cmd = new SqlCommand(paramSQL, conn))
                {
                    if (executeWithSQLParms)
                    {
                        SetSQLParameters(cmd, hshParm);
                    }

                    cmd.CommandTimeout = CommandTimeout;
                    if (m_Transactions.ContainsKey(connName))
                    {
                        cmd.Transaction = (SqlTransaction)m_Transactions[connName];
                    }
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    // The optional UPDATEBATCHSIZE setting controls how many rows an Update sends
                    // per round trip. A value that won't parse throws FormatException, which the
                    // catch below logs and rethrows.
                    if (getAppSettings("UPDATEBATCHSIZE") != "")
                    {
                        da.UpdateBatchSize = int.Parse(getAppSettings("UPDATEBATCHSIZE"));
                    }
                    da.Fill(dt);
                    WriteTrace(TraceLevel.Verbose, "Returned " + dt.Rows.Count + " rows");
                    WriteEndTime();
                    // Creating the builder on the adapter lets da.Update generate INSERT, UPDATE
                    // and DELETE commands from the SELECT; for updates and deletes, the SELECT
                    // must return a primary key or unique column.
                    SqlCommandBuilder builder = new SqlCommandBuilder(da);
                    if (m_Adapters.ContainsKey(dtName))
                    {
                        m_Adapters.Remove(dtName);
                    }
                    m_Adapters.Add(dtName, da);
                }
            }
            catch (Exception e)
            {
                // Any failure, including an unknown connection or a bad batch setting, is logged
                // with its message and stack trace before being rethrown.
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error running a SQL query: '{0}' - '{1}'", e.Message, e.StackTrace), DataSwitch);
                throw e;
            }
            return dt;
        }


        //This method adds SQL Parameters to the command that invokes updating of a store procedure.
        //Previously added parameters (for example in a sproc String) will also be added as SQL Parameters
        //when called by overload GetDataTable(string dtName, string connName, string sSQL,  Hashtable hshParm, bool executeWithSQLParms)

        public void SetSQLParameters(SqlCommand cmd, Dictionary<string, object> hshParm)
        {
            foreach (string sMember in hshParm.Keys)
            {
                SqlDbType type = SqlDbType.NVarChar;
                object value = hshParm[sMember];

                if (value is System.Guid)
                {
                    type = SqlDbType.UniqueIdentifier;
                }
                else if (value is Int32)
                {
                    type = SqlDbType.Int;
                }
                else if (value is Boolean)
                {
                    type = SqlDbType.Bit;
                }
                else if (value is Decimal)
                {
                    type = SqlDbType.Decimal;
                }
                else if (value is DateTime)
                {
                    type = SqlDbType.DateTime;
                    // DateTime.MinValue is outside the SQL range, so pass the smallest SQL date instead
                    if (((DateTime)value) == DateTime.MinValue)
                    {
                        value = System.Data.SqlTypes.SqlDateTime.MinValue;
                    }
                }
                else if (value is byte[])
                {
                    type = SqlDbType.VarBinary;
                }

                SqlParameter prm = cmd.Parameters.Add(sMember, type);
                if (value != null)
                {
                    prm.Value = value;
                }
                else
                {
                    prm.Value = DBNull.Value;
                }
            }
        }
        /// <summary>
        /// Finds the adapter by dt.TableName, so the table must still carry the name given to
        /// GetDataTable on this instance, or on one whose adapters were shared through
        /// CopyAdapters. It returns the number of rows the adapter wrote.
        /// </summary>
        public int UpdateDataTable(DataTable dt)
        {
            int numRows = 0;
            if (!m_Adapters.ContainsKey(dt.TableName))
            {
                throw new DatalayerException("DataTable " + dt.TableName + "adapter is not available");
            }
            SqlDataAdapter da = (SqlDataAdapter)m_Adapters[dt.TableName];
            WriteTrace(TraceLevel.Info, "UpdateDataTable: " + dt.TableName);
            // Set directly because WriteSQL isn't called on this path; WriteEndTime below reports
            // the Update's duration.
            startExecution = System.DateTime.Now;
            numRows = da.Update(dt);
            WriteTrace(TraceLevel.Info, numRows + "rows were updated in " + dt.TableName);
            WriteEndTime();

            return numRows;
        }
        #endregion
        #region transaction
        /// <summary>
        /// Allows one transaction per connection name, and only on an open connection. A name
        /// registered with a null connection passes both checks and starts nothing. The transaction
        /// is stored under the same name so the executors attach it.
        /// </summary>
        public void BeginTransaction(string connName)
        {
            if (m_Transactions.ContainsKey(connName))
            {
                throw new DatalayerException("Connection " + connName + " is already in transaction");
            }

            if (m_Connections.ContainsKey(connName))
            {
                SqlConnection conn = (SqlConnection)m_Connections[connName];
                if (conn != null)
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        throw new DatalayerException("Connection " + connName + " state is not available: " + conn.State.ToString());
                    }
                    SqlTransaction tr = conn.BeginTransaction();
                    m_Transactions.Add(connName, tr);

                }
            }
            else
            {
                throw new DatalayerException("Connection " + connName + " is not available");
            }
        }
        /// <summary>
        /// The entry is removed only after Commit returns; if Commit throws, the transaction stays
        /// registered under the name.
        /// </summary>
        public void CommitTransaction(string connName)
        {
            if (!m_Transactions.ContainsKey(connName))
            {
                throw new DatalayerException("Connection " + connName + " is not in transaction");
            }

            if (m_Connections.ContainsKey(connName))
            {
                SqlConnection conn = (SqlConnection)m_Connections[connName];
                if (conn != null)
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        throw new DatalayerException("Connection " + connName + " state is not available: " + conn.State.ToString());
                    }
                    m_Transactions[connName].Commit();
                    m_Transactions.Remove(connName);

                }
            }
            else
            {
                throw new DatalayerException("Connection " + connName + " is not available");
            }
        }
        /// <summary>
        /// The entry is removed only after Rollback returns; if Rollback throws, the transaction
        /// stays registered.
        /// </summary>
        public void RollbackTransaction(string connName)
        {
            if (!m_Transactions.ContainsKey(connName))
            {
                throw new DatalayerException("Connection " + connName + " is not in transaction");
            }

            if (m_Connections.ContainsKey(connName))
            {
                SqlConnection conn = (SqlConnection)m_Connections[connName];
                if (conn != null)
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        throw new DatalayerException("Connection " + connName + " state is not available: " + conn.State.ToString());
                    }
                    m_Transactions[connName].Rollback();
                    m_Transactions.Remove(connName);

                }
            }
            else
            {
                throw new DatalayerException("Connection " + connName + " is not available");
            }
        }
        #endregion
        #region utilities
        /// <summary>
        /// Assigns the same dictionary object, so adapters added later by either instance are
        /// visible to both, and dbman's own earlier adapters are dropped.
        /// </summary>
        public void CopyAdapters(xcDataManager dbman)
        {

            dbman.m_Adapters = this.m_Adapters;
        }

        /// <summary>
        /// Without a database object the GRANT has no ON clause.
        /// </summary>
        public void addRights(string connName, string rights, string user)
        {
            addRights(connName, rights, user, "");
        }
        /// <summary>
        /// Lookup order: the ControlPointSettings dictionary in the ASP.NET cache, by the exact key
        /// and then by the upper-cased key, then ConfigurationManager.AppSettings. A missing or
        /// empty value returns "", never null, which is what callers here test for.
        /// </summary>
        public static string getAppSettings(string key)
        {
            Dictionary<string, string> hsh = null;

            if (HttpContext.Current != null)
            {
                hsh = (Dictionary<string, string>)HttpContext.Current.Cache.Get("ControlPointSettings");
                if (hsh != null)
                {
                    if (hsh.ContainsKey(key))
                    {
                        return hsh[key];
                    }
                    else if (hsh.ContainsKey(key.ToUpper()))
                    {
                        return hsh[key.ToUpper()];
                    }
                }
            }
            else
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Getting app setting " + key + " -web context is null", DataSwitch);
            }

            string setting = ConfigurationManager.AppSettings[key];
            if ((setting == null) || (setting == string.Empty))
                return ("");
            else
                return (setting);
        }

        /// <summary>
        /// Builds suffix matches, with % only at the start. Values ["abc", "x'y"] and field "Name"
        /// give " and (Name like '%abc' or Name like '%x''y')". The list must hold at least one
        /// value, since values[0] is read unconditionally.
        /// </summary>
        public static string CreateMultiLikeClause(List<string> values, string field)
        {
            string mlClause = string.Empty;
            mlClause = string.Format(" and ({0} like '%{1}'", field, values[0].Replace("'", "''"));
            for (int i = 1; i < values.Count; i++)
            {
                mlClause += string.Format(" or {0} like '%{1}'", field, values[i].Replace("'", "''"));
            }
            return mlClause += ")";
        }

        /// <summary>
        /// sPreClause must supply the opening parenthesis: items ["a", "b"] with " and Code in ("
        /// give " and Code in ('a','b')", with single quotes doubled. An empty list returns "", so
        /// a caller can append the result unconditionally.
        /// </summary>
        public static string CreateInClause(List<string> items, string sPreClause)
        {
            string sItems = "";
            string inClause = "";

            foreach (string item in items)
            {
                sItems = sItems + "'" + item.Replace("'", "''") + "',";
            }
            if (!string.IsNullOrEmpty(sItems))
            {
                inClause = sPreClause + sItems.Substring(0, sItems.Length - 1) + ")";
            }
            return inClause;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="connName"></param>
        /// <param name="rights"></param>
        /// <param name="user"></param>
        /// <param name="sDBObject">The Database Object</param>
        public void addRights(string connName, string rights, string user, string sDBObject)
        {
            string sSQL = "GRANT " + rights + (string.IsNullOrEmpty(sDBObject) ? "" : " ON " + sDBObject) + " TO [" + (user == null ? user : user.Replace("]", "]]")) + "]";
            SqlConnection conn = getConnection(connName);
            if (conn.ServerVersion.StartsWith("08"))
            {
                sSQL = sSQL.Replace("AUTHENTICATE,", "");
            }
            ExecuteSQL(connName, sSQL);
        }
        #endregion

        #region tracing

        /// <summary>
        /// Logs the statement and each parameter's name, value and runtime type at Info, then
        /// stamps startExecution so the next WriteEndTime measures from here.
        /// </summary>
        public void WriteSQL(string sSQL, Dictionary<string, object> hshParm, string prelude)
        {
            WriteTrace(TraceLevel.Info, prelude + ": " + sSQL);
            if (hshParm != null)
            {
                foreach (string s in hshParm.Keys)
                {
                    object value = hshParm[s];
                    LoggingUtil.WriteTrace(TraceLevel.Info, "Parameter :" + s.ToString() + "; value:" + (value == null ? "" : value.ToString()) + "; type" + (value == null ? "" : value.GetType().ToString()), DataSwitch);
                }
            }
            startExecution = System.DateTime.Now;
        }
        /// <summary>
        /// Logs only when a start stamp is pending and then clears it, so a second call logs
        /// nothing; Duration() keeps the span positive if the clock moved back.
        /// </summary>
        public void WriteEndTime()
        {
            if (startExecution != DateTime.MinValue)
            {
                TimeSpan ts = System.DateTime.Now - startExecution;
                ts = ts.Duration();
                WriteTrace(TraceLevel.Verbose, "Execution took: " + ts.ToString());
                startExecution = DateTime.MinValue;
            }

        }
        /// <summary>
        /// The message goes out at TraceLevel.Info with the switch's display name in front,
        /// whatever level tr holds.
        /// </summary>
        public void WriteTrace(TraceLevel tr, string sMsg)
        {
            LoggingUtil.WriteTrace(TraceLevel.Info, DataSwitch.DisplayName + " :" + sMsg, DataSwitch);
        }
        #endregion

        /// <summary>
        /// Name of the connection the task log (xcTaskLog, xcTaskDetail) is written through.
        /// </summary>
        public const string strConnectionTaskLog = "TASKLOG";
    }
    #endregion

} //end namespace Belvovan.Datalayer
