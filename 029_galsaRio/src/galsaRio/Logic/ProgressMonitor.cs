/*
 * Tracks the status text of long-running tasks by task id. In web mode the text is kept in
 * xcCache; otherwise it is kept in a single field. A status starting with @@@@ is final: GetStatus
 * strips that prefix and reports isFinal. Cancel stores a final CANCEL, after which SetStatus and
 * SetFinalStatus stop writing and return false.
 */
using System;
using System.Web;
using System.Web.SessionState;



namespace galsaRio.Logic
{
    public class ProgressMonitor : IProgressMonitor
    {

        private bool isCancelled;
        public bool isWeb = true;

        /// <summary>
        /// Used only when isWeb is false. It holds one status for the whole monitor, whatever task
        /// id is passed.
        /// </summary>
        private string Status = "";

        /// <summary>
        /// Passed with every cache write in web mode.
        /// </summary>
        public int minutesToKeep = 20;


        public ProgressMonitor()
        {
            isWeb = true;
        }

        public ProgressMonitor(bool pisWeb)
        {
            isWeb = pisWeb;
        }


        public bool SetStatus(string taskID, object message)
        {
            if (CheckCancel(taskID))
                return false;            
            OverrideStatus(taskID, message);
            return true;
        }

        /// <summary>
        /// Writes without the cancel check, so it can replace a CANCEL.
        /// </summary>
        public void OverrideStatus(string taskID, object message)
        {
            if (isWeb)
                Belvovan.CommonCore.xcCache.SetStatus(taskID, message, minutesToKeep);
            else
                Status = message.ToString();
        }


        public bool SetFinalStatus(string taskID, object message)
        {
            return SetStatus(taskID, "@@@@" + message);
        }


        public string GetStatus(string taskID, ref bool isFinal)
        {
            isFinal = false;
            object message=null;
            if(isWeb)
                message = Belvovan.CommonCore.xcCache.GetStatus(taskID);
            else
                message = Status;
            if (message == null)
                return string.Empty;
            if (message.ToString().StartsWith("@@@@"))
            {
                message = message.ToString().Substring(4);
                isFinal = true;
            }
            return message.ToString();
        }

        public bool CheckCancel(string taskID)
        {
            bool isFinal=false;
            String status = GetStatus(taskID, ref isFinal);
            // Only a final CANCEL counts. SetStatus("t", "CANCEL") stores it without the prefix,
            // and that does not cancel.
            if (isFinal && status == "CANCEL")
                return true;
            return false;
        }


        public void Cancel(string taskID)
        {
            if(isWeb)
                Belvovan.CommonCore.xcCache.SetStatus(taskID, "@@@@CANCEL", minutesToKeep);
            else
                Status = "@@@@CANCEL";
        }

        public void RemoveStatus(string taskID)
        {
            Belvovan.CommonCore.xcCache.RemoveStatus(taskID);
        }
    }

}
