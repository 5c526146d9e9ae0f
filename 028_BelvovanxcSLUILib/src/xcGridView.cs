/*
 * Derives from Telerik's RadGridView and adds no members or behaviour.
 */
using Telerik.Windows.Controls;

namespace Belvovan.xcSLUILib
{
    public class xcGridView : RadGridView
    {
        #region Constructor
        public xcGridView()
        {
          
        }
        #endregion
    }
}
