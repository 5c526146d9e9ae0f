/*
 * Derives from the framework RadioButton in System.Windows.Controls; its empty constructor adds
 * nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belvovan.xcSLUILib
{
    public class xcRadioButton : RadioButton
    {
        #region Constructor
        public xcRadioButton()
        {
            
        }
        #endregion
    }
}
