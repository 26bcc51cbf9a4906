using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace GaldaVio.Base
{
    /// <summary>
    /// XmlSerializer round trips for the settings and data the suite keeps as XML, and text files
    /// that may be zipped. A schema is named by its file name (e.g. "IOF.xsd") and found as an
    /// embedded resource (Application.GetResourceStream), or else as a file of that name beside
    /// the program; a schema found nowhere means no validation.
    /// </summary>
    public static class XmlSerialisationHelper
    {
        public delegate void WriteTextFileDelegate(TextWriter textWriter);
        public delegate void ReadTextFileDelegate(TextReader textReader);

        /// <summary>
        /// The object read (default when it could not be read) and the error messages.
        /// </summary>
        public class DeserialisedWithErrors<T>
        {
            public DeserialisedWithErrors(T config, string[] errors)
            {
                this.Config = config;
                this.Errors = errors;
            }

            public T Config { get; private set; }
            public string[] Errors { get; private set; }
        }

        private static XmlWriterSettings WriterSettings()
        {
            return new XmlWriterSettings { Indent = true, NewLineChars = "\r\n" };
        }

        /// <summary>
        /// The object as indented XML; null gives null.
        /// </summary>
        public static string Serialise<T>(T value)
        {
            if (value == null)
            {
                return null;
            }
            using (StringWriter stringWriter = new StringWriter())
            {
                Serialise(stringWriter, value);
                return stringWriter.ToString();
            }
        }

        public static void Serialise<T>(TextWriter textWriter, T value)
        {
            using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, WriterSettings()))
            {
                new XmlSerializer(typeof(T) == typeof(object) && value != null ? value.GetType() : typeof(T)).Serialize(xmlWriter, value);
            }
        }

        /// <summary>
        /// Reads the object; empty text gives default. Malformed XML throws.
        /// </summary>
        public static T Deserialise<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return default(T);
            }
            using (StringReader reader = new StringReader(xml))
            {
                return Deserialise<T>(reader);
            }
        }

        /// <summary>An xsi:nil root (e.g. a service's "no message") is read as null, as the framework's serialiser reads it.</summary>
        public static T Deserialise<T>(TextReader textReader)
        {
            using (XmlReader reader = XmlReader.Create(textReader))
            {
                reader.MoveToContent();
                if (XmlConvert.ToBoolean(reader.GetAttribute("nil", XmlSchema.InstanceNamespace) ?? "false"))
                {
                    return default(T);
                }
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static T Deserialise<T>(Stream stream)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public static DeserialisedWithErrors<T> DeserialiseWithErrors<T>(string xml, string schema = null)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return new DeserialisedWithErrors<T>(default(T), new string[0]);
            }
            using (StringReader reader = new StringReader(xml))
            {
                return DeserialiseWithErrors<T>(reader, schema);
            }
        }

        /// <summary>
        /// Reads the object, collecting schema errors (when the schema is found) and the reason it
        /// could not be read, instead of throwing. The object is kept when only the schema
        /// complains.
        /// </summary>
        public static DeserialisedWithErrors<T> DeserialiseWithErrors<T>(TextReader textReader, string schema = null)
        {
            List<string> errors = new List<string>();
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
            XmlSchemaSet schemaSet = null;
            try
            {
                schemaSet = string.IsNullOrEmpty(schema) ? null : LoadSchema(schema);
            }
            catch (Exception e)
            {
                errors.Add("Schema " + schema + " could not be read: " + e.Message);
            }
            if (schemaSet != null)
            {
                settings.ValidationType = ValidationType.Schema;
                settings.Schemas = schemaSet;
                settings.ValidationEventHandler += (sender, e) =>
                {
                    errors.Add("Line " + e.Exception.LineNumber + ", position " + e.Exception.LinePosition + ": " + e.Message);
                };
            }
            T config = default(T);
            try
            {
                using (XmlReader reader = XmlReader.Create(textReader, settings))
                {
                    config = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                StringBuilder message = new StringBuilder(e.Message);
                for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    message.Append(" " + inner.Message);
                }
                errors.Add(message.ToString());
            }
            return new DeserialisedWithErrors<T>(config, errors.ToArray());
        }

        private static readonly Dictionary<string, XmlSchemaSet> schemas = new Dictionary<string, XmlSchemaSet>(StringComparer.OrdinalIgnoreCase);

        private static XmlSchemaSet LoadSchema(string schema)
        {
            lock (schemas)
            {
                if (!schemas.ContainsKey(schema))
                {
                    XmlSchemaSet set = null;
                    Stream stream = OpenSchema(schema);
                    if (stream != null)
                    {
                        using (stream)
                        {
                            set = new XmlSchemaSet { XmlResolver = new SchemaResolver() };
                            set.Add(null, XmlReader.Create(stream, new XmlReaderSettings { XmlResolver = new SchemaResolver() }));
                            set.Compile();
                        }
                    }
                    schemas[schema] = set;
                }
                return schemas[schema];
            }
        }

        private static Stream OpenSchema(string fileName)
        {
            fileName = Path.GetFileName(fileName);
            try
            {
                return Application.GetResourceStream(fileName);
            }
            catch (FileNotFoundException)
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
                return File.Exists(path) ? File.OpenRead(path) : null;
            }
        }

        /// <summary>
        /// Resolves a schema's include and import by file name, the same way.
        /// </summary>
        private class SchemaResolver : XmlUrlResolver
        {
            public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
            {
                Stream stream = OpenSchema(absoluteUri.IsAbsoluteUri ? absoluteUri.Segments[absoluteUri.Segments.Length - 1] : absoluteUri.OriginalString);
                return stream ?? base.GetEntity(absoluteUri, role, ofObjectToReturn);
            }
        }

        /// <summary>
        /// Writes a text file, or, when the file name ends ".zip", a zip holding one text file of
        /// the same name with the extension given.
        /// </summary>
        public static void WriteTextFileWhichMightBeZipped(string filename, string extensionInsideZip, WriteTextFileDelegate write)
        {
            if (!IsZip(filename))
            {
                using (StreamWriter writer = new StreamWriter(filename, false, new UTF8Encoding(false)))
                {
                    write(writer);
                }
                return;
            }
            using (FileStream file = new FileStream(filename, FileMode.Create))
            using (ZipArchive zip = new ZipArchive(file, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(Path.GetFileNameWithoutExtension(filename) + extensionInsideZip).Open(), new UTF8Encoding(false)))
            {
                write(writer);
            }
        }

        /// <summary>
        /// Reads a text file, or the first file in a zip (told by its content). A zip with no file
        /// calls nothing.
        /// </summary>
        public static void ReadTextFileWhichMightBeZipped(string filename, ReadTextFileDelegate read)
        {
            bool zipped;
            using (FileStream file = File.OpenRead(filename))
            {
                zipped = file.ReadByte() == 'P' && file.ReadByte() == 'K';
            }
            if (!zipped)
            {
                using (StreamReader reader = new StreamReader(filename))
                {
                    read(reader);
                }
                return;
            }
            using (ZipArchive zip = ZipFile.OpenRead(filename))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (entry.FullName.EndsWith("/"))
                    {
                        continue;
                    }
                    using (StreamReader reader = new StreamReader(entry.Open()))
                    {
                        read(reader);
                    }
                    return;
                }
            }
        }

        private static bool IsZip(string filename)
        {
            return string.Equals(Path.GetExtension(filename), ".zip", StringComparison.OrdinalIgnoreCase);
        }
    }
}
