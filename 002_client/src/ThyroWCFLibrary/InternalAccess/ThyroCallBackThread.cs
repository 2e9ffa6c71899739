/*
 * Receives server callbacks and delivers them on its own background thread. NewInfo and
 * AddInformation queue each Information under m_oLock and wake the thread. Delivery is held back
 * until ActivateCallback, so items that arrive earlier wait in the queue. Each item goes first to
 * the internal SubscriberWCF and then to the client callback set by SetCallback, if any. Stop
 * clears the flags and the client callback and wakes the thread so it can exit.
 */
using System;
using System.Threading;
using System.Collections;

using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.ThyroServiceReference;

namespace ThyroWCFLibrary.InternalAccess
{
	//-----------------------------------------------------------
	[System.ServiceModel.CallbackBehavior(UseSynchronizationContext = false)]
	internal class ThyroCallBackThread : IThyroServiceCallback
    {
	#region Member

        /// <summary>
        /// Optional client receiver; read and replaced only under m_oLock.
        /// </summary>
        internal IThyroServiceCallback m_oThyroServiceCallback = null;
        private Model.SubscriberWCF m_oSubscriberWCF = null;
        /// <summary>
        /// Pending items in arrival order; guarded by m_oLock.
        /// </summary>
        private Queue m_oInformationQueue = new Queue();
        protected Thread m_oThread = null;

        /// <summary>
        /// Auto-reset: a Set that arrives while an item is being delivered keeps the event
        /// signalled, so the next WaitOne returns at once.
        /// </summary>
        private EventWaitHandle m_waitHandle = new AutoResetEvent(false);


        private object m_oLock = new object();
        private bool m_bContinue = true;
        /// <summary>
        /// Until true, the loop only sleeps and the queue keeps growing.
        /// </summary>
        private bool m_bCallbackActive = false;

        #endregion

        #region CallBackThread

        /// <summary>
        /// Starts the delivery thread at once; it waits until ActivateCallback. IsBackground keeps
        /// it from holding the process open.
        /// </summary>
        public ThyroCallBackThread()
        {
            m_oSubscriberWCF = new Model.SubscriberWCF();            
            
            // Starten des Threads
            m_oThread = new Thread(new ThreadStart(ThreadLoop));
            m_oThread.Name = "ThyroCallBackThread";
            m_oThread.IsBackground = true;
            m_oThread.Start();
        }

        #endregion

        /// <summary>
        /// Enables delivery and wakes the loop so items queued before activation are sent.
        /// </summary>
        internal void ActivateCallback()
        {
            lock (m_oLock)
            {
                m_bCallbackActive = true;
                // Thread aufwecken: Informationen, die vorher kamen, warten schon
                m_waitHandle.Set();
            }
        }

        #region Queue

        /// <summary>
        /// After this the loop exits on its next check, and queued items are not delivered.
        /// </summary>
        public void Stop()
        {
            // Sperre einschließlich
            lock (m_oLock)
            {
                m_bCallbackActive = false;
                m_bContinue = false;
                m_oThyroServiceCallback = null;
                // Thread aufwecken
                m_waitHandle.Set();
            }
        }

        internal void SetCallback(IThyroServiceCallback oThyroServiceCallback)
        {
            // Sperre einschließlich
            lock (m_oLock)
            {
                m_oThyroServiceCallback = oThyroServiceCallback;
            }
        }

        // Wird von aussen aufgerufen
        internal void AddInformation(Information oInformation)
        {
            // Null items are ignored, so the queue only holds real items.
            if (oInformation != null)
            {
                // Sperre einschließlich
                lock (m_oLock)
                {
                    m_oInformationQueue.Enqueue(oInformation);
                    // Thread aufwecken
                    m_waitHandle.Set();
                }
            }
        }

        /// <summary>
        /// Returns null when the queue is empty, which sends the loop back to waiting.
        /// </summary>
        private Information GetNextInformation()
        {
            Information oInformation = null;

            lock (m_oLock)
            {
                if (m_oInformationQueue.Count > 0)
                {
                    oInformation = (Information)m_oInformationQueue.Dequeue();
                }
            }
            return oInformation;
        }

        // Callback des Servers: Information in die Warteschlange
        public void NewInfo(Information oInformation)
        {
            AddInformation(oInformation);
        }
        #endregion

        #region Loop

        private void ThreadLoop()
        {
            Information oInfo;
            while (m_bContinue)
            {
                // While active, items are delivered one after another without sleeping; the loop
                // waits only once the queue is empty.
                if (m_bContinue && m_bCallbackActive)
                {
                    if ((oInfo = GetNextInformation()) != null)
                    {
                        NewInformation(oInfo);
                        continue;
                    }
                }
                // Schlafen
                try
                {
                    if (m_bContinue)
                    {
                        m_waitHandle.WaitOne();
                    }
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }

        #endregion

        #region NewInformation

        /// <summary>
        /// The two deliveries have separate try blocks, so an exception in the subscriber does not
        /// stop delivery to the client.
        /// </summary>
        protected virtual void NewInformation(Information oInformation)
        {
            // vom statischen Server 

            try
            {
                m_oSubscriberWCF.NewInformation(oInformation);
            }
            catch (Exception ex)
            {
 				Helper.ConsoleWriteLine("Exception ThyroCallBack.NewInformation: "+ex.Message);
            }

            // vom Client 
            lock (m_oLock)
            {
                // statisches Objekt noch aktiv
                try
                {
                    // Checked under the lock, so a concurrent Stop or SetCallback cannot swap the
                    // receiver during the call.
                    if (m_oThyroServiceCallback != null)
                    {
                        m_oThyroServiceCallback.NewInfo(oInformation);
                    }
                }
                catch (Exception ex)
                {
                    Helper.ConsoleWriteLine("Exception ThyroCallBack.NewInformation: " + ex.Message);
                }
            }
        }

        #endregion
    }
}
