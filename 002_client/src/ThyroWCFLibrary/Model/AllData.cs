#region Using Directives

#endregion

namespace ThyroWCFLibrary.Model
{
    /// <summary>
    /// All main objects of model
    /// </summary>
    internal static class AllData
    {
        #region Public declarations

        /// <summary>
        /// Delegate for calling outside functions as for example ModelChanged
        /// </summary>
        /// <param name="myInfo">see m_eModelChanged</param>
        /// <param name="strLocation">Assigned controller location</param>
        /// <param name="oLink">Assigned device link</param>
        public delegate void ModelChanged(string myInfo, string strLocation, Link oLink);

        /// <summary>
        /// Activates or disactivate event m_eModelChanged
        /// </summary>
        public static ModelChanged MyModelChanged = null;

        #endregion

        #region Internal Declarations

        internal static LocationList m_oLocationList = new LocationList();      // List of all controllers available at this interface server
        internal static AccessRights m_oAccessRights = new AccessRights();      // Global access rights

        #endregion

        #region Private Declarations

        private static System.DateTime m_oDateTimeServerBuild = System.DateTime.Now;
        private static System.DateTime m_oDateTimeLastInfo = System.DateTime.Now;
        private static readonly object m_oLock = new object();

        #endregion

        #region Internal Properties

        internal static System.DateTime oDateTimeLastInfo { get { lock (m_oLock) { return m_oDateTimeLastInfo; } } set { lock (m_oLock) { m_oDateTimeLastInfo = value; } } }

        internal static System.DateTime oDateTimeServerBuild { get { lock (m_oLock) { return m_oDateTimeServerBuild; } } set { lock (m_oLock) { m_oDateTimeServerBuild = value; } } }

        #endregion
    }
}
