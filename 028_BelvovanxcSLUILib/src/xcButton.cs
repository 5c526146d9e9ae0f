/*
 * Derives from Telerik's RadButton and adds no members or behaviour.
 */
using Telerik.Windows.Controls;

namespace Belvovan.xcSLUILib
{
    public class xcButton : RadButton
    {
        #region Constructor
        public xcButton()
        {
          
        }
        #endregion
    }
}
