/*
 * Derives from Telerik's RadComboBox and adds no members; its empty constructor leaves
 * initialization to RadComboBox.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Charting;

namespace Belvovan.xcSLUILib
{
    public class xcComboBox : RadComboBox
    {
        #region Constructor
        public xcComboBox()
        {
          
        }
        #endregion
    }
}
