using System;
using System.IO;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.ExternalController;

namespace ThyroWCFLibrary.FirmwareFile
{
    /// <summary>
    /// Sends a firmware file to a location with three orders: UpdateClear with the length, then the
    /// data in parts, then UpdateStart with a CRC32 over the whole file.
    /// </summary>
    class Update
    {
        string m_strLocation = "";
        string m_strFile;
        FileStream m_oStream = null;
        byte[] m_aucData;
        ModelAccess m_oModelAccess;

        /// <summary>
        /// Each step runs only after the previous one returned OK. The first failing code is
        /// returned and the later orders are not sent.
        /// </summary>
        internal ReturnCode DoUpdate(ModelAccess oModelAccess, string strLocation,string strFile)
        {
            m_strFile = strFile;
            m_oModelAccess = oModelAccess;
            m_strLocation = strLocation;
            ReturnCode oRC = ReadFileIn();
            if (oRC == ReturnCode.OK)
            {
                oRC = UpdateInit();
            }
            if (oRC == ReturnCode.OK)
            {
                oRC = UpdateSendFile();
            }
            if (oRC == ReturnCode.OK)
            {
                oRC = UpdateStart();
            }
            return oRC;
        }
        
        public ReturnCode OpenFile()
        {
            if (m_oStream == null)
            {
                try
                {
                    // FileShare.None makes the open fail while another process holds the file. Any
                    // exception becomes ERROR.
                    m_oStream = File.Open(m_strFile, FileMode.Open, FileAccess.Read, FileShare.None);
                }
                catch
                {
                    m_oStream = null;
                    return ReturnCode.ERROR;
                }
            }
            return ReturnCode.OK;
        }

        public void CloseFile()
        {
            if (m_oStream != null)
            {
                try
                {
                    m_oStream.Close();
                }
                catch
                {
                }
                m_oStream = null;
            }
        }
        private ReturnCode ReadFileIn()
        {
            ReturnCode oRC = OpenFile();
            // Files over 3000000 bytes are refused. This also keeps the length inside int for the
            // cast below.
            if ((oRC == ReturnCode.OK) && (m_oStream.Length > 3000000L))
            {
                CloseFile();
                return ReturnCode.ERROR;
            }
            if (oRC == ReturnCode.OK)
            {
                try
                {
                    m_aucData = new byte[m_oStream.Length];
                    m_oStream.Read(m_aucData, 0, (int)m_oStream.Length);
                }
                catch
                {
                    oRC = ReturnCode.ERROR;
                }
            }
            CloseFile();
            return oRC;
        }
        private ReturnCode UpdateInit()
        {
            return m_oModelAccess.SendOrder(m_strLocation, Helper.GetArrayFromInt((uint)m_aucData.Length), OrderCode.UpdateClear);
        }
        private ReturnCode UpdateSendFile()
        {
            ReturnCode oRC = ReturnCode.OK;
            int nCounter = m_aucData.Length;
            int nPos = 0;
            // Parts are at most 1024 bytes, so 2500 bytes go out as 1024, 1024 and 452. An empty
            // file sends no part. The loop stops at the first part that does not return OK.
            while ((nCounter > nPos) && (oRC == ReturnCode.OK))
            {
                int nPart = nCounter - nPos;
                if (nPart > 1024) nPart = 1024;
                byte[] aucData = new byte[nPart];
                Array.Copy(m_aucData, nPos, aucData, 0, nPart);
                oRC = m_oModelAccess.SendOrder(m_strLocation, aucData, OrderCode.UpdateFilePart);
                nPos += nPart;
            }
            return oRC;
        }
        private ReturnCode UpdateStart()
        {
            CRC32_Firmware oCRC = new CRC32_Firmware();
            oCRC.CalcCRC(m_aucData, 0, m_aucData.Length);
            return m_oModelAccess.SendOrder(m_strLocation, Helper.GetArrayFromInt(oCRC.GetCRC()), OrderCode.UpdateStart);
        }
    }
}
