/*
 * Loads an Intel HEX file from disk through the stream-based IntelHex base. LoadFile clears the
 * data, opens a FileStream, and hands it to OpenStream. It then reads everything with ReadAll and
 * closes the stream again whatever ReadAll returned.
 */
using System.IO;
using ThyroWCFLibrary.Model;

namespace ThyroWCFLibrary.FirmwareFile
{
    /// <summary>
    /// Intel-HEX-Datei aus dem Dateisystem
    /// </summary>
    public class IntelHexFile : IntelHex
    {
        /// <summary>
        /// Non-null only between a successful Open and the next Close.
        /// </summary>
        private FileStream m_oFileStream = null;

        public IntelHexFile() : base() { }

        public ReturnCode LoadFile(string strPath)
        {
            ReturnCode eReturn = ReturnCode.OK;
            // Clearing first means a failed load leaves cleared data rather than the previous
            // file.
            ClearAll();
            if (!Open(strPath))
            {
                // Any failure in Open, whether the file is missing, access is denied, or
                // OpenStream rejects the stream, is reported as FirmwareFileNotFound.
                return ReturnCode.FirmwareFileNotFound;
            }
            eReturn = ReadAll();
            Close();
            return eReturn;
        }

        public bool Open(string strPath)
        {
            // With a stream already open, Open returns true without opening strPath.
            if (m_oFileStream == null)
            {
                try
                {
                    m_oFileStream = new FileStream(strPath, FileMode.Open, FileAccess.Read);
                    if (!OpenStream(m_oFileStream))
                    {
                        m_oFileStream.Close();
                        m_oFileStream = null;
                        return false;
                    }
                }
                catch
                {
                    m_oFileStream = null;
                    return false;
                }
            }
            return true;
        }

        public void Close()
        {
            // CloseStream runs even when no file stream is open.
            CloseStream();
            if (m_oFileStream != null)
            {
                try
                {
                    m_oFileStream.Close();
                }
                catch
                {
                }
                finally
                {
                    m_oFileStream = null;
                }
            }
        }
    }
}
