using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace WELTETIX.Misc.Util
{
    public static class XMLLoader
    {
        /// <summary>
        /// Opens an XML data file (a relative name is looked up beside the program) and hands the reader, positioned
        /// on the root element, to the callback. A missing or unreadable file is traced and skipped.
        /// </summary>
        public static void Load(string fileName, Action<XmlReader> onReadContent)
        {
            string path = Path.IsPathRooted(fileName) ? fileName : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            if (!File.Exists(path))
            {
                Trace.WriteLine("XMLLoader: file not found: " + path);
                return;
            }
            try
            {
                var settings = new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true, IgnoreProcessingInstructions = true };
                using (XmlReader reader = XmlReader.Create(path, settings))
                {
                    reader.MoveToContent();
                    onReadContent(reader);
                }
            }
            catch (XmlException ex)
            {
                Trace.WriteLine("XMLLoader: " + path + ": " + ex.Message);
                return;
            }
        }
    }
}
