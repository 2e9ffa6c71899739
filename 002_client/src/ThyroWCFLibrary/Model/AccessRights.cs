using System;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.Model
{
    class AccessRights
    {
        bool m_bPassword = false;
        bool m_bDeveloper = false;

        public bool bPassword { get { return m_bPassword; } }
        public bool bInternal { get { return m_bDeveloper; } }
        public bool bWriteAll { get { return m_bDeveloper; } }

        internal AccessRights()
        {
            // Passing nulls starts every instance with the password flag cleared.
            SetPassword(null, null);
        }
        private void ChangePassword(bool bPW)
        {
            if (bPW != m_bPassword)
            {
                m_bPassword = bPW;
            }
        }

        /// <summary>
        /// A match requires strAssembly followed by the current day and hour ("ddHH"), compared
        /// case-insensitively, so a valid value changes every hour. Null for either argument always
        /// clears the password flag.
        /// </summary>
        internal bool SetPassword(string strPassword,string strAssembly)
        {
            bool bRet = false;

            if ((strPassword != null) && (strAssembly != null))
            {
                string strPW;
                string strToday;
                DateTime dtNow = DateTime.Now;
                strPW = strPassword.ToLower();
                strToday = strAssembly + dtNow.ToString("ddHH");
                strToday = strToday.ToLower();
                bRet = strToday.Equals(strPW);
            }

            ChangePassword(bRet);
            return bRet;
        }
    }
}
