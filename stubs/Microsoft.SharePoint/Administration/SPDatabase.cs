// Stand-in for Microsoft.SharePoint.Administration.Database.SPDatabase (the code names it in the
// Administration namespace): a SQL Server database of the farm; its connection string names the
// farm's database server and login (Internal/FarmDatabases.cs: the SQL Server stand-in).
namespace Microsoft.SharePoint.Administration
{
    public class SPDatabase : SPPersistedObject
    {
        /// <summary>The farm's database server: its first server (127.0.0.1 when the farm file names none).</summary>
        internal static SPServer FarmDatabaseServer(SPFarm farm)
        {
            foreach (SPServer s in farm.Servers) return s;
            return new SPServer("127.0.0.1", "127.0.0.1", farm);
        }

        public SPDatabase(string name, SPServer server) : base(name, null)
        {
            Server = server;
        }

        public SPServer Server { get; private set; }

        public string DatabaseConnectionString
        {
            get { return Microsoft.SharePoint.Internal.FarmDatabases.ConnectionString(Server == null ? SPFarm.Local : Server.Farm, Name); }
        }
    }
}
