/*
 * Derives from the framework CheckBox in System.Windows.Controls and adds no members.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belvovan.xcSLUILib
{
    public class xcCheckBox : CheckBox
    {
        #region Constructor
        public xcCheckBox()
        {
           
        }
        #endregion

    }
}
