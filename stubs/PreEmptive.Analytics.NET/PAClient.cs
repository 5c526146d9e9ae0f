// Stands in for PreEmptive.Analytics.NET.PAClient: queues application start/stop and feature usage messages.
// Sending is where the real client reaches its messaging endpoint; this one reaches nothing: it hands the
// queued messages to the logger as not sent and drops them.
using System;
using System.Collections.Generic;
using System.Linq;
using PreEmptive.Analytics.Common;

namespace PreEmptive.Analytics.NET
{
    public class PAClient
    {
        private readonly Configuration configuration;
        private readonly ILogger logger;
        private readonly List<string> queue = new List<string>();
        private FlowController flow = new FlowController();

        public PAClient(Configuration configuration, ILogger logger)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration");
            this.configuration = configuration;
            this.logger = logger;
        }

        public Configuration Configuration { get { return configuration; } }

        /// <summary>Messages queued and not yet handed on.</summary>
        public IList<string> QueuedMessages { get { return queue.AsReadOnly(); } }

        public void ApplicationStart(ExtendedKeys keys, BinaryInfo binaryInfo, FlowController flowController)
        {
            if (flowController != null)
                flow = flowController;
            Enqueue("ApplicationStart", keys, binaryInfo);
        }

        public void ApplicationStop(ExtendedKeys keys, BinaryInfo binaryInfo)
        {
            Enqueue("ApplicationStop", keys, binaryInfo);
            SendMessages();
        }

        public void FeatureTick(string featureName, ExtendedKeys keys, BinaryInfo binaryInfo, FlowController flowController)
        {
            Enqueue("FeatureTick " + featureName, keys, binaryInfo);
        }

        public void SendMessages()
        {
            if (queue.Count == 0)
                return;
            if (logger != null)
                logger.LogInfo(string.Format("{0} usage message(s) for {1} not sent: no telemetry endpoint is reached ({2}).", queue.Count, configuration.ApplicationName, configuration.Endpoint));
            queue.Clear();
        }

        private void Enqueue(string kind, ExtendedKeys keys, BinaryInfo binaryInfo)
        {
            string message = kind;
            if (binaryInfo != null)
                message += " at " + binaryInfo.ClassName + "." + binaryInfo.MethodName;
            if (keys != null && keys.Count > 0)
                message += " [" + string.Join(", ", keys.Select(k => k.Key + "=" + k.Value)) + "]";
            if (queue.Count >= flow.QueueSize)
            {
                if (logger != null)
                    logger.LogWarning("Usage message queue is full; message dropped: " + message);
                return;
            }
            queue.Add(message);
            if (queue.Count >= flow.HighWater)
                SendMessages();
        }
    }
}
