using System.Web;
using Belvovan.Datalayer;
using galsaRio.Logic;

namespace Belvovan.Lib
{
    /// <summary>
    /// The data manager of the web application: an xcDataManager that keeps the request it was made in,
    /// so that the statement files are read from the App_Data folder of the application.
    /// </summary>
    public class WebDataManager : xcDataManager
    {
        public HttpContext context;

        public WebDataManager()
        {
            context = HttpContext.Current;
        }

        public override string getDefaultPath(string fileName)
        {
            if (context == null)
            {
                return base.getDefaultPath(fileName);
            }
            return CoreCommon.getDefaultPath(fileName + ".xml", context);
        }
    }
}
