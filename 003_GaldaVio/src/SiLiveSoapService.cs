/*
 * Adds a SOAP header that carries an API key, plus a SOAP extension that logs each message passing
 * through a method marked with the trace attribute. The extension swaps the transport stream for a
 * memory buffer in ChainStream. Outgoing data is logged after serialization and then copied to the
 * real stream. Incoming data is copied into the buffer before deserialization, logged and rewound.
 * The buffer swap must happen before either stage runs, and both stages rely on resetting Position
 * to 0.
 */
namespace GaldaVio
{
    using GaldaVio.Common;
    using System;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    public class SI_Verification : SoapHeader
    {
        /// <summary>
        /// Lowercase field name; WriteOutput masks the XML element with this name in outgoing logs.
        /// </summary>
        public string apikey;

        public SI_Verification() { }

        public SI_Verification(string apiKey) => apikey = apiKey;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TraceExtensionAttribute : SoapExtensionAttribute
    {
        public override Type ExtensionType => typeof(TraceExtension);

        public override int Priority { get; set; }

        private string _filename = @"D:\log.txt";

        public string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }
    }

    // for logging purposes 
    public class TraceExtension : SoapExtension
    {
        private Stream _oldStream; 
        private Stream _newStream;
        public override Stream ChainStream(Stream stream)
        {
            // Keeps the real stream and returns a fresh buffer, so the framework serializes into
            // and deserializes from the buffer instead of the transport.
            _oldStream = stream;
            _newStream = new MemoryStream();
            return _newStream;
        }

        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute) => ((TraceExtensionAttribute)attribute).Filename;

        public override object GetInitializer(Type serviceType) => null;

        public override void Initialize(object initializer)
        {

        }

        public override void ProcessMessage(SoapMessage message)
        {
            switch (message.Stage)
            {
                case SoapMessageStage.AfterSerialize:
                    WriteOutput();
                    break;

                case SoapMessageStage.BeforeDeserialize:
                    WriteInput();
                    break;

                case SoapMessageStage.BeforeSerialize:
                case SoapMessageStage.AfterDeserialize:
                    break;

                default:
                    throw new Exception("invalid stage");
            }
        }

        public void WriteOutput()
        {
            // The serializer leaves the buffer positioned at its end, so it is rewound before
            // reading.
            _newStream.Position = 0;
            
            string outContent = new StreamReader(_newStream).ReadToEnd();
            string xml = string.Empty;

            try
            {
                // Falls back to the raw text when FormatXml throws, for example on content that is
                // not well-formed XML.
                xml = Helper.FormatXml(outContent);
            }
            catch (Exception)
            {
                xml = outContent;
            }

            // Replaces the key's content, with or without a namespace prefix. For example,
            // "<ns:apikey>abc</ns:apikey>" becomes "<ns:apikey>***</ns:apikey>". Singleline lets
            // the value span line breaks.
            xml = Regex.Replace(xml, @"<((\w+:)?apikey)>.*?</((\w+:)?apikey)>", "<$1>***</$3>", RegexOptions.Singleline);

            // LEN reports the raw length, not the length of the formatted text.
            Reader.Instance.OnLogEvent("SiLiveSoapService OUT ::: LEN " + outContent.Length + Environment.NewLine + xml, LogLevel.Logger);

            // Rewound again because reading the buffer for the log moved it to the end.
            _newStream.Position = 0;
            Copy(_newStream, _oldStream);
        }

        public void WriteInput()
        {
            Copy(_oldStream, _newStream);

            _newStream.Position = 0;
            string inContent = new StreamReader(_newStream).ReadToEnd();
            string xml = string.Empty;

            try
            {
                xml = Helper.FormatXml(inContent);
            }
            catch (Exception)
            {
                xml = inContent;
            }

            // Only the logged copy is cut to 500 characters; the buffer itself is untouched.
            if (xml.Length > 500)
            {
                xml = xml.Substring(0, 500) + " (TRUNCATED)";
            }

            Reader.Instance.OnLogEvent("SiLiveSoapService  IN ::: LEN " + inContent.Length + Environment.NewLine + xml, LogLevel.Logger);
            // Rewound so that deserialization reads the message from its start.
            _newStream.Position = 0;
        }

        /// <summary>
        /// Writes the text of `from` plus a line terminator to `to`, then flushes. Neither stream
        /// is rewound or closed here.
        /// </summary>
        public static void Copy(Stream from, Stream to)
        {
            TextReader reader = new StreamReader(from);
            TextWriter writer = new StreamWriter(to);
            writer.WriteLine(reader.ReadToEnd());
            writer.Flush();
        }
    }
}
