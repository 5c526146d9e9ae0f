/*
 * Gives dynamic question user controls a shared change notification: a derived control calls
 * OnDynamicQuestionOnChange with its id, value and display text, and every subscriber to
 * DynamicQuestionOnChange receives them packed in a DynamicQuestionDataChangedEventArgs.
 */
using System;
using System.Web;
using System.Web.UI;

namespace xcAdmin
{
    public class DynamicQuestionDataChangedEventArgs : EventArgs
    {
        
        public string ControlId;
        public object value;
        public string text;

        public DynamicQuestionDataChangedEventArgs(string id, object val, string txt)
        {
            ControlId = id;
            value = val;
            text = txt;
        }
    }
    
    public class xcDQBase : System.Web.UI.UserControl
    {
        #region Dynamic question changed event

        //Declare the event
        public event DynamicQuestionDataChangedEventHandler DynamicQuestionOnChange;

        protected void OnDynamicQuestionOnChange(string ControlId, object value, string text)
        {
            DynamicQuestionDataChangedEventHandler handler = DynamicQuestionOnChange;
            if (handler != null)
            {
                // The sender passed is null, so subscribers must identify the source through
                // ControlId in the arguments.
                handler(null, new DynamicQuestionDataChangedEventArgs(ControlId, value, text));
            }
        } 

        #endregion
    }
}
