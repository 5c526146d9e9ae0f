// Stand-in for System.Workflow.Runtime.CorrelationToken: ties external-event activities of the same
// conversation together.
namespace System.Workflow.Runtime
{
    public sealed class CorrelationToken
    {
        public CorrelationToken()
        {
        }

        public CorrelationToken(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public string OwnerActivityName { get; set; }
    }
}
