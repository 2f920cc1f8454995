using System.IO;
using System.Xml;

namespace Jallenor.Licensing.Common.Util
{
    /// <summary>
    /// XML Reader that loads a namespace-less XML
    /// Originally created for reading of License XML File
    /// </summary>
    public class XmlWithoutNamespaceTextReader : XmlTextReader
    {
        /// <summary>
        /// Every node reports no namespace, so namespaced license XML still binds to the
        /// namespace-less License type.
        /// </summary>
        public override string NamespaceURI
        {
            get { return string.Empty; }
        }

        public XmlWithoutNamespaceTextReader(TextReader reader) : base(reader)
        {
            // A null resolver keeps external DTDs and entities from being fetched while reading.
            XmlResolver = null;
        }
    }
}
