using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Jallenor.Licensing.Common.LicenseData;

namespace Jallenor.Licensing.Common.Util
{
    /// <summary>
    /// Common XML Serialization Processes for Licensing
    /// </summary>
    public class XmlUtils
    {
        /// <summary>
        /// XML Serialization of License
        /// </summary>
        /// <param name="license"></param>
        /// <param name="licenseXmlDoc"></param>
        public static void XmlSerializeLicense(License license, XmlDocument licenseXmlDoc)
        {
            // Serializes by the runtime type, so a subclass of License writes its extra public
            // properties too.
            var licenseSerializer = new XmlSerializer(license.GetType());
            //XMLSerializerNamespaces to remove additional namespaces
            var ns = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace stops the serializer from adding the
            // xsi and xsd declarations to the root.
            ns.Add("", "");
            using (var stringWriter = new StringWriter())
            using (var xmlWriter = new XmlTextWriter(stringWriter) { Formatting = Formatting.None })
            {
                licenseSerializer.Serialize(xmlWriter, license, ns);
                // StringWriter is UTF-16, so the declaration written by the serializer names
                // utf-16; it is rewritten below so a document saved later declares utf-8.
                licenseXmlDoc.LoadXml(stringWriter.ToString());
                // Only patched when a declaration exists; an XmlDocument passed in must be empty
                // or LoadXml replaces its content.
                if (licenseXmlDoc.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
                {
                    ((XmlDeclaration)licenseXmlDoc.FirstChild).Encoding = "utf-8";
                }
            }
        }

        /// <summary>
        /// Transform an XmlDocument to an XmlString
        /// </summary>
        /// <param name="xmlDoc">XmlDocument you wish to convert to String</param>
        /// <returns></returns>
        public static string GetXmlString(XmlDocument xmlDoc)
        {
            using (var stringWriter = new StringWriter())
            using (var xmlWriter = new XmlTextWriter(stringWriter) { Formatting = Formatting.None })
            {
                // Formatting.None keeps the output free of added whitespace, so the same document
                // always yields the same string.
                xmlDoc.WriteTo(xmlWriter);
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// This method transforms an XElement to an XmlElement
        /// </summary>
        /// <param name="xElement">XElement you wish to convert</param>
        /// <returns></returns>
        public static XmlElement ConvertToXmlElement(XElement xElement)
        {
            XmlDocument xDoc = new XmlDocument();

            using (var xmlReader = xElement.CreateReader())
            {
                // The new document holds a copy, so later changes to the XmlElement do not reach
                // the XElement.
                xDoc.Load(xmlReader);
            }
            return xDoc.DocumentElement;
        }

        /// <summary>
        /// This method transforms an XDocument to an XmlDocument
        /// </summary>
        /// <param name="xDocument">XDocument you wish to convert</param>
        /// <returns></returns>
        public static XmlDocument ConvertToXmlDocument(XDocument xDocument)
        {
            var xmlDocument = new XmlDocument();

            using (var xmlReader = xDocument.CreateReader())
            {
                xmlDocument.Load(xmlReader);
            }
            return xmlDocument;
        }
    }
}
