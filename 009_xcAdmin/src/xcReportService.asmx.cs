/*
 * Implements IxcReportService by returning a new DataSet named UserData for a user-rights request.
 */
using galsaRio.Logic;
using System.Data;

public class xcReportService : IxcReportService
{
	public DataSet GetUserRights(string sUsers, bool isCached)
	{
		Traverse oTraverse = new Traverse();
		string[] sInclude = { "FARM", "SERVER", "WAP", "SITE", "WEB", "USER", "RIGHTS" };
		return new DataSet("UserData");
    }
}
