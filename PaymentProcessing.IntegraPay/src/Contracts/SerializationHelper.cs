/*
 * Converts objects to and from XML with XmlSerializer for the card-vault messages, and turns every
 * failure into a harmless value: Serialize yields an empty string and Deserialize yields a newly
 * constructed instance. Output is indented, and the XML declaration names UTF-8 because
 * StringWriterUtf8 reports that encoding to the XmlWriter.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PaymentProcessing.IntegraPay.Contracts
{
    public static class SerializationHelper
    {
        private static readonly XmlWriterSettings _Settings = new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true };

        public static string Serialize<T>(T dataObject)
        {
            using (var output = new StringWriterUtf8())
            using (var writer = XmlWriter.Create(output, _Settings))
            {
                if (dataObject == null)
                    return string.Empty;

                try
                {
                    // Mapping the empty prefix to the empty namespace keeps XmlSerializer from
                    // adding the xsi and xsd declarations to the root element.
                    var namespaces = new XmlSerializerNamespaces();
                    namespaces.Add("", "");
                    var serializer = new XmlSerializer(typeof(T), "");
                    serializer.Serialize(writer, dataObject, namespaces);
                    // The string is taken before the finally block closes the writer and the
                    // output.
                    return output.ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
                finally
                {
                    writer.Close();
                    output.Close();
                }
            }
        }

        public static T Deserialize<T>(string xml) where T : new()
        {
            if (string.IsNullOrEmpty(xml))
            {
                // Null or empty input, like any parse failure below, yields a new T and never
                // null.
                return new T();
            }

            try
            {
                using (var input = new StringReader(xml))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    return (T)serializer.Deserialize(input);
                }
            }
            catch (Exception)
            {
                return new T();
            }
        }
    }

    /// <summary>
    /// By default the StringWriter class has its Encoding declared as
    /// UTF-16 because it inherits its encoding from the underlying
    /// StringBuilder.
    /// </summary>
    internal class StringWriterUtf8 : StringWriter
    {
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
