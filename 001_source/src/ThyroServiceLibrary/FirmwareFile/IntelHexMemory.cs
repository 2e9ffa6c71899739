/*
 * Feeds IntelHex from an in-memory uploaded file. LoadFile resets the parse state, wraps the
 * FileUpdate buffer in a MemoryStream through Open, runs the two-pass ReadAll and then closes the
 * streams. The parsed image stays in m_aucData after Close, so CheckFirmware and GetFirmwarePart
 * can still be used afterwards.
 */
using System.IO;

using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.Service.WCF;

namespace ThyroServiceLibrary.FirmwareFile
{
    public class IntelHexMemory : IntelHex
    {
        private FileUpdate m_oFileUpdate;
        private MemoryStream m_oMemoryStream = null;

        public IntelHexMemory() : base() { }

        public ReturnCode LoadFile(FileUpdate oFileUpdate)
        {
            ReturnCode eReturn = ReturnCode.OK;

            m_oFileUpdate = oFileUpdate;

            // Without this reset, addresses left from a previous load would widen this file's
            // range.
            ClearAll();

            if (!Open())
            {
                return ReturnCode.FirmwareError;
            }

            eReturn = ReadAll();

            // Runs whether parsing succeeded or not, so the stream is never left open after
            // LoadFile.
            Close();

            return eReturn;
        }

        public bool Open()
        {
            // A new stream is built only when none is open. If OpenStream fails, the new stream is
            // closed and Open reports false.
            if (m_oMemoryStream == null)
            {
                try
                {
                    m_oMemoryStream = new MemoryStream(m_oFileUpdate.GetBuffer());

                    if (!OpenStream(m_oMemoryStream))
                    {
                        m_oMemoryStream.Close();
                        m_oMemoryStream = null;
                        return false;
                    }
                }
                catch
                {
                    m_oMemoryStream = null;

                    return false;
                }
            }

            return true;
        }

        public void Close()
        {
            // The reader is closed first, then the stream underneath it.
            CloseStream();

            if (m_oMemoryStream != null)
            {
                try
                {
                    m_oMemoryStream.Close();
                }
                catch
                {
                }
                finally
                {
                    m_oMemoryStream = null;
                }
            }
        }
    }
}
