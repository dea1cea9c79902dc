using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace NCommon
{
    /// <summary>
    /// Runs queued delegate calls in order on one background thread of its own.
    /// </summary>
    public class AsyncDelegateQueue : IDisposable
    {
        private readonly Queue<KeyValuePair<Delegate, object[]>> iCalls = new Queue<KeyValuePair<Delegate, object[]>>();
        private readonly Thread iThread;
        private bool iDisposed = false;

        public AsyncDelegateQueue(string aName)
        {
            iThread = new Thread(Run);
            iThread.Name = aName;
            iThread.IsBackground = true;
            iThread.Start();
        }

        /// <summary>
        /// Queues a call of aDelegate with aArgs; a null delegate is skipped.
        /// </summary>
        public void Queue(Delegate aDelegate, object[] aArgs)
        {
            if (aDelegate == null) return;
            lock (iCalls)
            {
                iCalls.Enqueue(new KeyValuePair<Delegate, object[]>(aDelegate, aArgs));
                Monitor.Pulse(iCalls);
            }
        }

        private void Run()
        {
            while (true)
            {
                KeyValuePair<Delegate, object[]> call;
                lock (iCalls)
                {
                    while (iCalls.Count == 0)
                    {
                        if (iDisposed) return;
                        Monitor.Wait(iCalls);
                    }
                    call = iCalls.Dequeue();
                }
                try
                {
                    call.Key.DynamicInvoke(call.Value);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(iThread.Name + ": " + e);
                }
            }
        }

        /// <summary>
        /// Runs what is queued, then ends the thread.
        /// </summary>
        public void Dispose()
        {
            lock (iCalls)
            {
                iDisposed = true;
                Monitor.Pulse(iCalls);
            }
            if (Thread.CurrentThread != iThread) iThread.Join();
        }
    }

    /// <summary>
    /// Holds the monitor of an object until disposed.
    /// </summary>
    public class SingleLock : IDisposable
    {
        private readonly object iObject;

        public SingleLock(object aObject)
        {
            iObject = aObject;
            Monitor.Enter(iObject);
        }

        public void Dispose()
        {
            Monitor.Exit(iObject);
        }
    }
}
