/*
 * Derives from Telerik's RadChart and adds nothing; its empty constructor leaves setup to
 * RadChart.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Charting;

namespace Belvovan.xcSLUILib
{
    public class xcChart : RadChart
    {
        #region Constructor
        public xcChart()
        {
           
        }
        #endregion
    }
}
