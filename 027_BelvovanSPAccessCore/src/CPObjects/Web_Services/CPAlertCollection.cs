/*
 * Declares an internal class with only an empty constructor, so it holds no state and exposes no
 * behaviour.
 */
using Belvovan.SPAccessCore.Alerts;
using Belvovan.Core.Logic;
using System.Web.Script.Serialization;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.CPObjects.Web_Services
{
    class CPAlertCollection
    {
        public CPAlertCollection()
        {
        }
    }
}
