/*
 * Static facade over the shared telemetry client. ApplicationStart fetches the client into
 * paClient and sends the start message. ApplicationStop and FeatureTick use that field, so
 * ApplicationStart must run first. CPVersion and SerialNumber are the values the factory reads
 * when it creates the client.
 */
using System.Collections.Generic;
using PreEmptive.Analytics.NET;
using PreEmptive.Analytics.Common;

namespace ControlPoint.ThirdPartyWrapper
{
    public static class TelemetryPreemptive
    {
        public static PAClient paClient;
        public static string CPVersion;
        public static string SerialNumber = "";

        /// <summary>
        /// The CPVersion parameter hides the static field. It is sent only as the "SPVersion" key
        /// and does not set the field the factory reads. queueSize and highWater go into the flow
        /// controller.
        /// </summary>
        public static void ApplicationStart(string CPVersion, string WFEs, int queueSize, int highWater)
        {
            paClient = PAClientFactory.GetPAClient();
            //FlowController contains settings that control
            //how and when the library will connect to the messaging endpoint and send the records.
            FlowController flowController = new FlowController();
            flowController.QueueSize = queueSize;
            flowController.HighWater = highWater;
            BinaryInfo binaryInfo = new BinaryInfo();
            binaryInfo.MethodName = "AppStart";
            binaryInfo.ClassName = "MainPage";
            ExtendedKeys extKeys = new ExtendedKeys();
            extKeys.Add("SPVersion", CPVersion);
            extKeys.Add("WFEs", WFEs);
            paClient.ApplicationStart(extKeys, binaryInfo, flowController);
        }

        public static void ApplicationStop()
        {
            // clean up 
            paClient.ApplicationStop(null, null);
        }

        /// <summary>
        /// Extended must be non-null. Its pairs are copied first, then BusinessAdmin and Scheduled
        /// are added. The tick is queued, and only sendMessage set to true flushes the queue
        /// immediately.
        /// </summary>
        public static void FeatureTick(string featureName, string isBA, string isScheduled, bool sendMessage, Dictionary<string, string> Extended)
        {
            ExtendedKeys extendedKeys = new ExtendedKeys();

            foreach (string key in Extended.Keys)
            {
                extendedKeys.Add(key, Extended[key]);
            }

            extendedKeys.Add("BusinessAdmin", isBA);
            extendedKeys.Add("Scheduled", isScheduled);

            paClient.FeatureTick(featureName, extendedKeys, null, null);
            if (sendMessage)
                paClient.SendMessages();
        }
    }
}
