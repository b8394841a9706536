using System.IO;
using System.Xml.Serialization;

namespace EZCommon
{
    /// <summary>
    /// Reads an object of type T back from the XML that XmlSerializer writes for it.
    /// </summary>
    public class EzSerializer<T>
    {
        public T Deserialize(string sXml)
        {
            using (StringReader reader = new StringReader(sXml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
