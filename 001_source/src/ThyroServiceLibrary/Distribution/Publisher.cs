/*
 * Delivers queued Information objects to a subclass on a dedicated background thread. The
 * constructor starts the thread, which polls until CompleteInit sets m_bInit, registers itself in
 * Server.s_oPublisherList, and then alternates between draining the queue through the virtual
 * NewInformation and blocking on an auto-reset event. Producers call AddInformation or
 * AddInformationAlive, which enqueue under m_oLock and signal the event. CloseQueue clears the
 * queue, stops the loop and wakes the thread. SetVersion(0) makes the thread drop SendOtherInfos
 * messages.
 */
using System;
using System.Collections;
using System.Threading;

using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.HelperClass;

namespace ThyroServiceLibrary.Distribution
{
    internal class Publisher
    {
        private Thread m_oThread;

        /// <summary>
        /// Shared between producer threads and the publisher thread; every access goes through
        /// m_oLock.
        /// </summary>
        private Queue m_oInformationQueue = new Queue();

        private Boolean m_bContinue = true;
        protected Boolean m_bInit;

        protected UInt32 m_unVersion;

        /// <summary>
        /// Auto-reset, so a Set that arrives while the thread is still draining stays signalled,
        /// and the next WaitOne returns at once instead of missing that item.
        /// </summary>
        private EventWaitHandle m_waitHandle = new AutoResetEvent(false);

        /// <summary>
        /// Time of the last enqueue, which AddInformationAlive uses to decide whether a keep-alive
        /// is due.
        /// </summary>
        private DateTime m_oDateTime = DateTime.Now;

        private Object m_oLock = new Object();

        public Publisher()
        {
            try
            {
                m_oThread = new Thread(new ThreadStart(ThreadLoop));
                m_oThread.Name = "ServerPublisherThread";
                m_oThread.IsBackground = true;
                m_oThread.Start();
            }

            catch (Exception exc)
            {
                Helper.AddServerDebugLogEntry(exc);
            }
        }

        public void CloseQueue()
        {
            Server.s_oPublisherList.Remove(this);

            lock (m_oLock)
            {
                try
                {
                    m_oInformationQueue.Clear();
                }
                catch (Exception exc)
                {
                    Helper.AddServerDebugLogEntry(exc);
                }

                m_bContinue = false;

                try
                {
                    m_waitHandle.Set();
                }
                catch (Exception exc)
                {
                    Helper.AddServerDebugLogEntry(exc);
                }

            }
        }

        internal void AddInformationAlive()
        {
            Information oInformation = new Information();

            DateTime dtNow = DateTime.Now;

            Double dtSeitLetztem = (dtNow - m_oDateTime).TotalMilliseconds;

            // A CheckAlive is queued only after more than 1200 ms without any enqueue. For
            // example, with the last enqueue at 0 ms, a call at 1500 ms queues one and a call at
            // 1000 ms does nothing; queuing it also resets the timer.
            if (dtSeitLetztem > 1200)
            {
                oInformation.m_unInfoTyp = (uint)InformationTyp.CheckAlive;
                oInformation.m_strPortName = null;
                oInformation.m_aucLink = null;
                oInformation.m_oObject = null;

                AddInformation(oInformation);
            }
        }

        internal void AddInformation(Information oInformation)
        {
            if (oInformation != null)
            {
                lock (m_oLock)
                {
                    m_oDateTime = DateTime.Now;

                    m_oInformationQueue.Enqueue(oInformation);

                    try
                    {
                        m_waitHandle.Set();
                    }
                    catch (Exception exc)
                    {
                        Helper.AddServerDebugLogEntry(exc);
                    }
                }
            }
        }

        private Information GetNextInformation()
        {
            lock (m_oLock)
            {
                if (m_oInformationQueue.Count > 0)
                {
                    Information oInfo = (Information)m_oInformationQueue.Dequeue();

                    // When the version is 0, SendOtherInfos items are discarded and the next item
                    // is fetched by recursion. The Monitor lock is re-entrant, so the nested call
                    // can take it again.
                    if ((m_unVersion == 0) && (oInfo.m_unInfoTyp == (uint)InformationTyp.SendOtherInfos))
                    {
                        return GetNextInformation();
                    }

                    return oInfo;
                }
            }

            return null;
        }

        private void ThreadLoop()
        {
            // Polls every 100 ms until CompleteInit is called. If CloseQueue runs first, the
            // thread exits without ever registering in the publisher list.
            while (!m_bInit)
            {
                if (!m_bContinue)
                {
                    return;
                }

                Thread.Sleep(100);
            }

            Server.s_oPublisherList.Add(this);

            while (m_bContinue)
            {
                Information oInformation;

                // m_bContinue is checked before each dequeue, so CloseQueue stops delivery between
                // two items, not only when the queue is empty.
                while (m_bContinue && ((oInformation = GetNextInformation()) != null))
                {
                    NewInformation(oInformation);
                }

                try
                {
                    if (m_bContinue)
                    {
                        // Blocks until AddInformation or CloseQueue calls Set.
                        m_waitHandle.WaitOne();
                    }
                }
                catch (ThreadInterruptedException exc)
                {
                    Helper.AddServerDebugLogEntry(exc);

                }

                catch (Exception exc)
                {
                    Helper.AddServerDebugLogEntry(exc);
                }
            }

            // CloseQueue has already removed this instance, so this is a second removal for the
            // same object.
            Server.s_oPublisherList.Remove(this);
        }

        public void SetVersion(UInt32 unVersion)
        {
            m_unVersion = unVersion;
        }

        public void CompleteInit()
        {
            m_bInit = true;
        }

        /// <summary>
        /// Called on the publisher thread, once per item, in queue order. The base version does
        /// nothing.
        /// </summary>
        protected virtual void NewInformation(Information oInformation) { }
    }
}
