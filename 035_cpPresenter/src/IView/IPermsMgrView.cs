/*
 * A view implements this so a presenter can show status with optional elapsed time, set up
 * controls and collect task data. It can also read a named control's values as a PropertyDict.
 */
using Belvovan.CommonCore;
using System;
using galsaRio.Logic;

namespace cpPresenter.IView
{
    public interface IPermsMgrView: Belvovan.CommonCore.xcIView
    {
        void SetStatus(string message);
        void SetStatus(string status, TimeSpan timeelapsed);
        void InitializeControls();        
        bool SetPermsionTaskData();
        PropertyDict GetControlValues(string controlname);        
    }
}
