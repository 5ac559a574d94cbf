/*
 * Runs queued actions one at a time on a dedicated named background thread, ordered by a due time
 * read from a per-instance stopwatch. Callers on any thread enqueue through postAction,
 * postActionDelay or sendAction, all of which go through postItem, which inserts into the
 * time-sorted list and pulses it; the worker loop takes the head through getNextMessage once it is
 * due. mTaskQueue is both the queue lock and the wait object, while each TaskItem is its own
 * monitor so sendAction can block until the worker has run it. shutdown enqueues a stop action and
 * joins.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using log4net;

namespace VellaLix.Utils.Common
{
    public class ResultWrapper<ResultT>
    {
        public ResultT result;
    }

    public class Handler
    {
        // message queue is sorted by "when", the smaller when's message is in head,
        private List<TaskItem> mTaskQueue;
        private Thread mWorkThread;
        private string mName;
        private Stopwatch mStopWatch;
        /// <summary>
        /// Read and cleared only on the worker thread: the stop action posted by shutdown clears
        /// it, so the loop ends right after that action runs.
        /// </summary>
        private bool mRunning = true;
        /// <summary>
        /// Set under the queue lock once the worker has stopped taking items; sendAction checks it
        /// so it does not wait on an item that will never run.
        /// </summary>
        private bool mExited = false;

        public Handler(string name)
        {
            this.mTaskQueue = new List<TaskItem>();
            this.mName = name;
            this.mStopWatch = Stopwatch.StartNew();
            mWorkThread = new Thread(() => { loop(); });
	        mWorkThread.Name = mName;
            // The worker begins processing as soon as the constructor returns.
            mWorkThread.Start();
        }

        public void shutdown() {
		    // Items queued ahead of the stop action still run; items behind it, including delayed
		    // ones, are dropped by the drain in loop. Must not be called on the worker thread,
		    // since Join would wait on its own thread.
		    postAction(delegate() { mRunning = false; });
		    mWorkThread.Join();
            mWorkThread = null;
        }

        private void loop()
        {
	        log.Info("Loop Thread[" + mName + "] start, managed thread id: " + mWorkThread.ManagedThreadId);

            while (mRunning)
            {
                // Null means nothing was due yet or the wait timed out or was pulsed, so the loop
                // simply asks again.
                TaskItem item = getNextMessage();

                if (item == null)
                {
                    continue;
                }

                // The lock is held while running so that a sendAction caller, which holds this
                // lock until Monitor.Wait releases it, cannot miss the Pulse below.
                lock (item)
                {
                    if (item.action0 != null)
                    {
                        try
                        {
                            item.action0();
					    }
					    catch(Exception e)
                        {
						    // The exception is logged and swallowed so one failing action does not
						    // end the worker thread.
						    log.Warn("Loop Thread[" + mName + "]Exception occurs when running item:" + e.StackTrace);
					    }
				    }

                    // Wakes a sendAction caller waiting on this item; posted items have no waiter
                    // and the pulse has no effect.
                    Monitor.Pulse(item);
                }
            }
            List<TaskItem> pending;
            // Setting mExited and emptying the queue in one locked step means a sendAction that
            // posts after this sees mExited and removes its own item instead of waiting.
            lock (mTaskQueue)
            {
                mExited = true;
                pending = new List<TaskItem>(mTaskQueue);
                mTaskQueue.Clear();
            }
            // Each abandoned item is pulsed so sendAction callers blocked on it return without the
            // action having run.
            foreach (TaskItem p in pending)
            {
                lock (p)
                {
                    Monitor.Pulse(p);
                }
            }
            log.Warn("Loop Thread[" + mName + "] exit");
        }

        public void postAction(System.Action action)
        {
            TaskItem messageItem = new TaskItem(action);
            postItem(messageItem, 0);
        }

        public void postActionDelay(System.Action action, long delay)
        {
            TaskItem messageItem = new TaskItem(action);
            postItem(messageItem, delay);
        }

        public void removeAction(System.Action action)
        {
            lock (mTaskQueue)
            {
                // Matches by delegate equality (same method and target) and removes every queued
                // copy, delayed or not; an item the worker has already taken is unaffected.
                mTaskQueue.RemoveAll(x => x.action0 == action);
            }
        }

        public void sendAction(System.Action action)
        {
            TaskItem messageItem = new TaskItem(action);
            // The item lock is taken before posting, so the worker cannot lock and pulse the item
            // until Monitor.Wait below has started waiting and released it.
            lock (messageItem)
            {
                postItem(messageItem, 0);
                lock (mTaskQueue)
                {
                    if (mExited)
                    {
                        mTaskQueue.Remove(messageItem);
                        return;
                    }
                }
                // Blocks until loop runs the item, or until the drain after shutdown pulses it.
                Monitor.Wait(messageItem);
            }
        }

        private void postItem(TaskItem message, long delay)
        {
            lock (mTaskQueue)
            {
                // Undelayed items are stamped one second in the past, never below 0: at elapsed
                // 5000 ms the stamp is 4000, so the item sorts ahead of a 100 ms delayed item
                // stamped 5100.
                message.when = Math.Max(0, mStopWatch.ElapsedMilliseconds - (1 * 1000));
                if (delay > 0)
                {
                    message.when = mStopWatch.ElapsedMilliseconds + delay;
                }

                // find the appropriate insert point
                int insertPoint = 0;
                // The scan stops at the first strictly later stamp, so items with equal stamps
                // keep the order they were posted in.
                for (; insertPoint < mTaskQueue.Count; insertPoint++)
                {
                    if (mTaskQueue[insertPoint].when > message.when)
                    {
                        break;
                    }
                }

                mTaskQueue.Insert(insertPoint, message);
                // Wakes the worker so it re-reads the head, for example when the new item is due
                // sooner than the one it is timing.
                Monitor.Pulse(mTaskQueue);
            }
        }

        /// <summary>
        /// Returns the head item only once its stamp has passed; otherwise it waits on the queue
        /// and returns null so loop asks again.
        /// </summary>
        private TaskItem getNextMessage()
        {
            TaskItem messageItem = null;
            try
            {
                lock (mTaskQueue)
                {
                    if (mTaskQueue.Count > 0)
                    {
                        messageItem = mTaskQueue.ElementAt(0);
                        if (messageItem.when > this.mStopWatch.ElapsedMilliseconds)
                        {
                            // Head due at 7000 with elapsed 6400 waits at most 600 ms; a Pulse
                            // from postItem ends the wait early.
                            Monitor.Wait(mTaskQueue, (int)(messageItem.when - this.mStopWatch.ElapsedMilliseconds));
                            return null;
                        }
                        else
                        {
                            mTaskQueue.RemoveAt(0);
                            return messageItem;
                        }
                    }
                    else
                    {
                        // Empty queue waits with no timeout until postItem pulses it.
                        Monitor.Wait(mTaskQueue);
                    }
                }
            }
            catch (Exception e)
            {
                log.Warn("Loop Thread[" + mName + "] with", e);
            }
            return null;
        }

	    private static readonly ILog log = LogManager.GetLogger(typeof(Handler).Name);
    }

    class TaskItem
    {
        public System.Action action0 { get; set;}
        /// <summary>
        /// Due time in milliseconds on the owning Handler's stopwatch.
        /// </summary>
        public long when { get; set; }

        public TaskItem(System.Action action)
        {
            when = 0;
            action0 = action;
        }
    }
}
