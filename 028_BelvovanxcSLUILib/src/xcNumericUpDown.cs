/*
 * Derives from Telerik's RadNumericUpDown and adds no members or behaviour of its own.
 */
using Telerik.Windows.Controls;

namespace Belvovan.xcSLUILib
{
    public class xcNumericUpDown : RadNumericUpDown
    {
        #region Constructor
        public xcNumericUpDown()
        {

        }
        #endregion

    }
}
