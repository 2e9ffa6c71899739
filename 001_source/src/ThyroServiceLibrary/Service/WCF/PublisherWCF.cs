/*
 * A Publisher subclass that hands each dequeued Information to a WCF client callback on the
 * publisher thread. A null callback is written to the event log at construction, and every item is
 * then dropped. An exception from the callback is logged with the item's port and type, and
 * delivery goes on with the next item.
 */
using System;
using System.Diagnostics;

using ThyroServiceLibrary.Data;

using ThyroServiceLibrary.Distribution;
using ThyroServiceLibrary.HelperClass;

namespace ThyroServiceLibrary.Service.WCF
{
    internal class PublisherWCF : Publisher
    {
        private IThyroServiceCallback m_oIThyroServiceCallback;

        /// <summary>
        /// Leaves the callback null, so NewInformation never delivers anything.
        /// </summary>
        public PublisherWCF()
            : base()
        {
        }

        public PublisherWCF(IThyroServiceCallback oIThyroServiceCallback)
            : base()
        {
            m_oIThyroServiceCallback = oIThyroServiceCallback;

            if (m_oIThyroServiceCallback == null)
            {
                Helper.AddApplicationEventLogEntry("Couldn't open callback channel.", EventLogEntryType.Error);
            }
        }

        protected override void NewInformation(Information oInformation)
        {
            {
                try
                {
                    if (m_oIThyroServiceCallback != null)
                    {
                        // Runs on the publisher thread, so a slow client delays every later item
                        // in this queue.
                        m_oIThyroServiceCallback.NewInfo(oInformation);
                    }
                }
                catch (Exception exc)
                {
                    // The log entry names the port and the InformationTyp. For a CheckAlive item
                    // the port is null, so that part of the message is empty.
                    Helper.AddServerDebugLogEntry(exc, "NewInformation: Port=" + oInformation.m_strPortName + "  " + ((InformationTyp)oInformation.m_unInfoTyp).ToString());
                }
            }
        }
    }
}
