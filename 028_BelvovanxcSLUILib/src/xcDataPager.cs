/*
 * Derives from Telerik's RadDataPager; its empty constructor adds nothing beyond the base.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace Belvovan.xcSLUILib
{
    public class xcDataPager : RadDataPager
    {
        #region Constructor
        public xcDataPager()
        {
            
        }
        #endregion 
      
    }
}
