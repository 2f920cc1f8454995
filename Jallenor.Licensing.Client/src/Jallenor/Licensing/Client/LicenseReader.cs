/*
 * Loads a license XML file and checks its XML digital signature against the RSA key held in that
 * signature's KeyInfo. Only if the check passes is the document deserialized into a License. An
 * unreadable file, a root not named license, or a missing Signature element throws
 * LicenseFileException. A signature that does not verify throws LicenseSignatureException.
 */
using Jallenor.Licensing.Common.Exceptions;
using Jallenor.Licensing.Common.LicenseData;
using Jallenor.Licensing.Common.Util;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Jallenor.Licensing.Client
{
    class LicenseReader
    {
        public static License ReadLicense(string fileName)
        {
            XDocument xmlDoc = null;

            try
            {
                xmlDoc = XDocument.Load(fileName);
            }
            catch
            {
                // Any load error, such as a missing file or malformed XML, becomes
                // LicenseFileException, and the original exception is not kept.
                throw new LicenseFileException();
            }

            // XName.ToString includes a namespace in braces, so only an un-namespaced root named
            // license in any letter case matches.
            if (xmlDoc != null && xmlDoc.Root.Name.ToString().ToLowerInvariant() == "license")
            {
                XNamespace ns = "http://www.w3.org/2000/09/xmldsig#";
                // The Signature element must be a direct child of the root.
                var signatureElement = xmlDoc.Root.Element(ns + "Signature");

                bool isLicenseValid = false;

                if (signatureElement != null)
                {
                    // If KeyInfo, KeyValue or RSAKeyValue is absent, the chained Element calls
                    // throw NullReferenceException.
                    var signedData = signatureElement.Element(ns + "KeyInfo").Element(ns + "KeyValue").Element(ns + "RSAKeyValue");

                    var modulus = signedData.Element(ns + "Modulus").Value;
                    var exponent = signedData.Element(ns + "Exponent").Value;

                    // Malformed base64 in Modulus or Exponent throws FormatException here.
                    RSAParameters rsa = new RSAParameters()
                    {
                        Modulus = Convert.FromBase64String(modulus),
                        Exponent = Convert.FromBase64String(exponent)
                    };

                    var signXmlElement = XmlUtils.ConvertToXmlElement(signatureElement);

                    using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider()) //RSA Provider
                    {
                        RSA.ImportParameters(rsa);

                        //Create a new SignedXml object and pass it the XML document class.
                        SignedXml signedXml = new SignedXml(XmlUtils.ConvertToXmlDocument(xmlDoc));

                        //Load the signed XML.
                        signedXml.LoadXml(signXmlElement);

                        // True only when the signature matches the document under the imported
                        // key.
                        isLicenseValid = signedXml.CheckSignature(RSA);
                    }

                    if (isLicenseValid)
                    {
                        License license = null;
                        XmlSerializer xmlLicense = new XmlSerializer(typeof(License));

                        // The whole document, signature included, is serialized without formatting
                        // and fed to the serializer.
                        using (StringReader sreader = new StringReader(xmlDoc.ToString(SaveOptions.DisableFormatting)))
                        using (var xmlReader = new XmlWithoutNamespaceTextReader(sreader))
                        {
                            license = (License)xmlLicense.Deserialize(xmlReader);
                        }

                        return license;
                    }
                    else
                    {
                        throw new LicenseSignatureException();
                    }
                }
            }

            throw new LicenseFileException();
        }
    }
}
