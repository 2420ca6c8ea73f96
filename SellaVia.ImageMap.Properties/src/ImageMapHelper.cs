/*
 * Turns an object into compact XML with DataContractSerializer, with no declaration and no
 * indentation, and reads such XML back into a given type. The editor's helper and
 * ImageMapPropertyControl both use it for the Areas XML, so each reads the other's output.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace SellaVia.ImageMap.Properties
{
    public static class ImageMapHelper
    {
        public static string SerializeObject(object value)
        {
            // The serializer is built for the runtime type of value, so a null value throws.
            var serializer = new DataContractSerializer(value.GetType());
            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings { Indent = false, OmitXmlDeclaration = true }))
                {
                    serializer.WriteObject(xmlWriter, value);
                }
                // The string is read only after the XmlWriter is disposed, which flushes its
                // buffered output into the StringWriter.
                return stringWriter.ToString();
            }
        }

        public static T DeserializeObject<T>(string xml)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stringReader = new StringReader(xml))
            {
                using (var xmlReader = XmlReader.Create(stringReader))
                {
                    return (T)serializer.ReadObject(xmlReader);
                }
            }
        }
    }
}
