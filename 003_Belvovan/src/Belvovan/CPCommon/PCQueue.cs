using System;
using System.Collections.Generic;
using System.Threading;

namespace Belvovan.CPCommon
{
    /// <summary>
    /// Producer/consumer queue: a fixed number of worker threads run the enqueued actions in
    /// order of arrival. Shutdown stops the workers once the queue is empty.
    /// </summary>
    public class PCQueue
    {
        private readonly object locker = new object();
        private readonly Thread[] workers;
        private readonly Queue<Action> itemQ = new Queue<Action>();

        public PCQueue(int workerCount)
        {
            workers = new Thread[workerCount];
            for (int i = 0; i < workerCount; i++)
            {
                workers[i] = new Thread(Consume) { IsBackground = true };
                workers[i].Start();
            }
        }

        /// <summary>Ends the workers after the queued actions; waits for them when asked.</summary>
        public void Shutdown(bool waitForWorkers)
        {
            // A null action tells one worker to stop.
            foreach (Thread worker in workers)
                EnqueueItem(null);
            if (waitForWorkers)
                foreach (Thread worker in workers)
                    worker.Join();
        }

        public void EnqueueItem(Action item)
        {
            lock (locker)
            {
                itemQ.Enqueue(item);
                Monitor.Pulse(locker);
            }
        }

        private void Consume()
        {
            while (true)
            {
                Action item;
                lock (locker)
                {
                    while (itemQ.Count == 0)
                        Monitor.Wait(locker);
                    item = itemQ.Dequeue();
                }
                if (item == null)
                    return;
                try
                {
                    item();
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "PCQueue: " + ex.Message, LoggingUtil.GeneralTraceSwitch);
                }
            }
        }
    }
}
