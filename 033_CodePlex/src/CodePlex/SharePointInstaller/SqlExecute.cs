using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Belvovan.Datalayer;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// Opens the installer's connection to the ControlPoint database server and runs SQL script
    /// files on it.
    /// </summary>
    public static class SqlExecute
    {
        const string ConnectionName = "CPInstallDBScripts";

        /// <summary>
        /// Opens the named connection of dataManager to the server's master database, with SQL
        /// credentials when a user is given, else integrated security. The connection (without
        /// password) is kept as the last SQL line for the error report.
        /// </summary>
        public static SqlConnection ConnectToServer(string server, string user, string password, xcDataManager dataManager)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            builder.InitialCatalog = "master";
            if (String.IsNullOrEmpty(user))
            {
                builder.IntegratedSecurity = true;
                InstallConfiguration.SQLLastLine = builder.ConnectionString;
            }
            else
            {
                builder.UserID = user;
                InstallConfiguration.SQLLastLine = builder.ConnectionString;
                builder.Password = password;
            }
            return dataManager.OpenSQLConnection(ConnectionName, builder.ConnectionString);
        }

        /// <summary>
        /// Runs the script's batches (split at GO lines) in order. The two accounts are passed
        /// as @ApplicationServiceAccount and @CentralAdminServiceAccount to the batches that use
        /// them. Returns the number of batches run, or -1 on a SQL error, whose message,
        /// statement and number are kept in InstallConfiguration.
        /// </summary>
        public static int RunSqlScript(string scriptFile, SqlConnection connection, string serviceAccount, string caServiceAccount)
        {
            string script = File.ReadAllText(scriptFile);
            int batches = 0;
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim().Length == 0)
                {
                    continue;
                }
                InstallConfiguration.SQLLastLine = batch.Trim();
                try
                {
                    using (SqlCommand command = new SqlCommand(batch, connection))
                    {
                        command.CommandTimeout = 0;
                        if (batch.Contains("@ApplicationServiceAccount"))
                        {
                            command.Parameters.AddWithValue("@ApplicationServiceAccount", serviceAccount);
                        }
                        if (batch.Contains("@CentralAdminServiceAccount"))
                        {
                            command.Parameters.AddWithValue("@CentralAdminServiceAccount", caServiceAccount);
                        }
                        command.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    InstallConfiguration.SQLErrorMessage = ex.Message;
                    InstallConfiguration.SQLInstallStatus = ex.Number;
                    return -1;
                }
                batches++;
            }
            return batches;
        }
    }
}
