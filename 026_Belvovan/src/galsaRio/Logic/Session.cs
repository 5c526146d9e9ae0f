/*
 * Records, ends and looks up web sessions keyed by a session GUID in the database reached through
 * the DBCONN key. Each static method opens its own admin connection, runs one named SQL command
 * with a parameter dictionary and closes the connection in a finally block, so a failing command
 * still releases it.
 */
using System;
using System.Collections.Generic;
using Belvovan.Lib;
using Belvovan.Datalayer;
using quaveRex.Logic.CommonProcessing;

namespace galsaRio.Logic
{
    public class Session
    {
        public static void CreateSesion(string SessionGuid, string User, System.Web.HttpRequest request)
        {
            WebDataManager web = CommonC.OpenAdminConnection("DBCONN");
            try
            {
                Dictionary<string, object> dParams = new Dictionary<string, object>();
                dParams.Add("@SessionGuid", SessionGuid);
                // The user name is resolved to an id over the same open connection before the
                // insert, and the client address comes from the request's UserHostAddress.
                dParams.Add("@UserId", CommonC.GetUserId(User, web, "DBCONN"));
                dParams.Add("@IPAddress", request.UserHostAddress );
                web.ExecuteSQL("DBCONN", "SQL", "INSERT_SESSION", dParams);
            }
            finally
            {
                web.CloseAll();
            }
        }

        public static void LogoutSesion(string SessionGuid)
        {
            WebDataManager web = CommonC.OpenAdminConnection("DBCONN");
            try
            {
                Dictionary<string, object> dParams = new Dictionary<string, object>();
                dParams.Add("@SessionGuid", SessionGuid);
                web.ExecuteSQL("DBCONN", "SQL", "LOGOUT_SESSION", dParams);
            }
            finally
            {
                web.CloseAll();
            }
        }

        public static String GetUser(string SessionGuid)
        {
            WebDataManager web = CommonC.OpenAdminConnection("DBCONN");
            string usr = "";
            try
            {
                Dictionary<string, object> dParams = new Dictionary<string, object>();
                dParams.Add("@SessionGuid", SessionGuid);
                CPSqlDataReader rs = web.GetDatareader("DBCONN", "SQL", "GET_SESSION_USER", dParams);
                // Only the first column of the first row is read; when no row matches, the method
                // returns an empty string.
                if (rs.Read())
                {
                    usr = (string)rs[0];
                }
                rs.Close();
            }
            finally
            {
                web.CloseAll();
            }
            return usr;
        }
    }
}
