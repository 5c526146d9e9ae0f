/*
 * Declares the contract for controls that supply their own default CSS class name.
 */
using System.Web;

namespace Belvovan.Lib
{
    public interface IxcControl
    {
        string GetDefaultClass();
    }
}
