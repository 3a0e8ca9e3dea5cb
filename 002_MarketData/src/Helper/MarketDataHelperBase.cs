/*
 * Tracks a work queue with a cursor and sorts a set of ManualResetEvent slots into busy and free
 * ones for thread-pool dispatchers. Index starts at -1; GetQueueItem advances it before reading,
 * while PeekQueueItem reads the same next item without moving it. A signaled event counts as free
 * and an unsignaled one as busy, and ResizeEvents narrows a set down to its busy members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MarketData.Helper
{
    public class MarketDataHelperBase<T>
    {
        List<T> queue = null;
        int currentIndex = -1;
        public MarketDataHelperBase()
        {
        }

        public List<T> Queue { get => queue; set => queue = value; }

        /// <summary>
        /// Performs one random swap of two distinct positions per item. The early return for fewer
        /// than two items keeps the distinct-index retry loop from spinning forever on a one-item
        /// list.
        /// </summary>
        public void ShuffleQueue()
        {
            int queueCount = queue.Count;
            if (queueCount < 2)
                return;
            Random random = new Random();
            for (int i = 0; i < queueCount; i++)
            {
                int randomIndex1 = random.Next(0, queueCount);
                int randomIndex2 = random.Next(0, queueCount);
                while (randomIndex1.Equals(randomIndex2))
                    randomIndex2 = random.Next(0, queueCount);
                T item = queue[randomIndex1];
                queue[randomIndex1] = queue[randomIndex2];
                queue[randomIndex2] = item;
            }
        }

        public T PeekQueueItem()
        {
            if (queue == null)
                return default(T);
            // Past the end, both Peek and Get return default(T), which is null for reference
            // types; callers use that to detect exhaustion.
            if ((currentIndex + 1) < queue.Count)
                return queue[currentIndex + 1];
            else
                return default(T);
        }
        public T GetQueueItem()
        {
            if (queue == null)
                return default(T);
            if ((currentIndex + 1) < queue.Count)
                return queue[++currentIndex];
            else
                return default(T);
        }

        /// <summary>
        /// Setting Index to -1 rewinds the queue, so the next GetQueueItem returns item 0.
        /// </summary>
        public int Index { get => currentIndex; set => currentIndex = value; }

        public ManualResetEvent[] ResizeEvents(ManualResetEvent[] events)
        {
            // When no slot is busy, the original array is returned unchanged, because
            // WaitHandle.WaitAny rejects an empty array.
            ManualResetEvent[] busyEvents = GetBusyEvents(events);
            // we can't have a zero length event
            if ( busyEvents.Length != 0)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"Resizing event queue to {busyEvents.Length}");
                ManualResetEvent[] resizedEvents = new ManualResetEvent[busyEvents.Length];
                Array.Copy(busyEvents, resizedEvents, busyEvents.Length);
                return resizedEvents;
            }
            return events;
        }
        public ManualResetEvent[] GetBusyEvents(ManualResetEvent[] resetEvents)
        {
            List<ManualResetEvent> busyEvents = new List<ManualResetEvent>();
            for (int i = 0; i < resetEvents.Length; i++)
            {
                // WaitOne(0) polls without blocking; false means the event is still reset, so its
                // worker has not signaled yet.
                if (!resetEvents[i].WaitOne(0))
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, $"Event {resetEvents[i].SafeWaitHandle.DangerousGetHandle().ToString()} is still doing work");
                    busyEvents.Add(resetEvents[i]);
                }
            }
            MDTrace.WriteLine(LogLevel.DEBUG, $"The event queue has {busyEvents.Count} busy slots");
            return busyEvents.ToArray();
        }
        public ManualResetEvent[] GetAvailableEvents(ManualResetEvent[] resetEvents)
        {
            List<ManualResetEvent> avaialbleEvents = new List<ManualResetEvent>();
            for (int i = 0; i < resetEvents.Length; i++)
            {
                if (resetEvents[i].WaitOne(0))
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, $"Event {resetEvents[i].SafeWaitHandle.DangerousGetHandle().ToString()} is available for work");
                    avaialbleEvents.Add(resetEvents[i]);
                }
            }

            return avaialbleEvents.ToArray();
        }
    }
}
