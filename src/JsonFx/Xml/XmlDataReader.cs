using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using JsonFx.Json;

namespace JsonFx.Xml {
    /// <summary>
    /// IDataReader to auto-deserialize XML via an provided XmlReaderSettings and XmlSerializerNamespaces
    /// </summary>
    public class XmlDataReader : IDataReader {
        #region Constants

        /// <summary>
        /// Standard MIME type for XML content.
        /// </summary>
        public const string XmlMimeType = "application/xml";

        #endregion Constants

        #region Fields

        private readonly XmlReaderSettings Settings;

        #endregion Fields

        #region Init

        /// <summary>
        /// settings is required and a null throws ArgumentNullException; a null namespaces gets a
        /// default set with an empty prefix, which is not stored.
        /// </summary>
        public XmlDataReader(
            XmlReaderSettings settings,
            XmlSerializerNamespaces namespaces)
        {
            if (settings == null) {
                throw new ArgumentNullException("settings");
            }
            this.Settings = settings;

            if (namespaces == null) {
                namespaces = new XmlSerializerNamespaces();
                namespaces.Add(String.Empty, String.Empty);
            }
        }

        #endregion Init

        #region IDataReader Members

        /// <summary>
        /// Gets the MIME content type which the IDataReader handles.
        /// </summary>
        public string ContentType {
            get { return XmlMimeType; }
        }

        /// <summary>
        /// Deserializes data from the TextReader to the target Type.
        /// </summary>
        /// <param name="type">the Type to which to deserialize the input</param>
        public object Deserialize(TextReader input, Type type) {
            XmlReader reader = XmlReader.Create(input, this.Settings);

            // Skips the declaration, comments and whitespace so XmlSerializer starts on the root
            // element.
            reader.MoveToContent();
            // A new XmlSerializer is built for the requested type on every call.
            XmlSerializer serializer = new XmlSerializer(type);
            return serializer.Deserialize(reader);
        }

        #endregion IDataReader Members

        /// <summary>
        /// Auto conformance accepts fragments as well as whole documents; CloseInput false leaves
        /// the caller's reader open.
        /// </summary>
        public static XmlReaderSettings CreateSettings() {
            return new XmlReaderSettings() {
                CloseInput = false,
                ConformanceLevel = ConformanceLevel.Auto,
                IgnoreComments = true,
                IgnoreWhitespace = true,
                IgnoreProcessingInstructions = true
            };
        }
    }
}
