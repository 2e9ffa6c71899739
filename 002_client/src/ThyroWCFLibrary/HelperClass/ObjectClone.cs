using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ThyroWCFLibrary.Model;

namespace ThyroWCFLibrary.HelperClass
{
    /// <summary>
    /// Deep copy through a binary serialization round trip. Every object in the graph must be
    /// serializable, or Serialize throws.
    /// </summary>
    public static class ObjectClone
    {
        public static T Clone<T>(T RealObject)
        {
            using (Stream stream = new MemoryStream())
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, RealObject);
                // Rewind before reading, otherwise Deserialize starts at the end of the stream.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }
    }
    /// <summary>
    /// Read-only carrier of a return code and its link. The names default to empty strings, not
    /// null.
    /// </summary>
    public class TransmitToError
    {
        ReturnCode m_oRC;
        Link m_oLink;
        string m_strResourceName;
        string m_strInstanceName;

        public TransmitToError(ReturnCode oRC, Link oLink, string strResourceName = "", string strInstanceName = "")
        {
            m_oRC = oRC;
            m_oLink = oLink;
            m_strResourceName = strResourceName;
            m_strInstanceName = strInstanceName;
        }
        public ReturnCode oRC
        {
            get
            {
                return m_oRC;
            }
        }
        public Link oLink
        {
            get
            {
                return m_oLink;
            }
        }
        public string strResourceName
        {
            get
            {
                return m_strResourceName;
            }
        }
        public string strInstanceName
        {
            get
            {
                return m_strInstanceName;
            }
        }
    }
}
