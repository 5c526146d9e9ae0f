// Stands in for PreEmptive.Analytics.NET.FlowController: how many messages the client queues before it sends them.
namespace PreEmptive.Analytics.NET
{
    public class FlowController
    {
        public FlowController()
        {
            QueueSize = 100;
            HighWater = 50;
        }

        public int QueueSize { get; set; }
        public int HighWater { get; set; }
    }
}
