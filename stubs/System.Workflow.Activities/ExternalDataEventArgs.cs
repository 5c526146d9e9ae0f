// Stand-in for System.Workflow.Activities.ExternalDataEventArgs: the data of an event a host raises into
// a workflow instance.
namespace System.Workflow.Activities
{
    [Serializable]
    public class ExternalDataEventArgs : EventArgs
    {
        public ExternalDataEventArgs(Guid instanceId)
        {
            InstanceId = instanceId;
        }

        public Guid InstanceId { get; set; }
        public string Identity { get; set; }
        public bool WaitForIdle { get; set; }
        public object WorkItem { get; set; }
    }
}
