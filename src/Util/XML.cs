/*
 * Runs an XSLT stylesheet over XML from a stream or a file and returns the output as a string, and
 * evaluates XPath over a stream. Both transform overloads open an XmlReader and pass it to
 * Transform, which loads the stylesheet, adds the parameters and writes into a StringWriter.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Util
{
    public static class XML
    {
        public static string XslTransformToString(Stream xml, string xsltPath, Dictionary<string, object> parameters)
        {
            // The caller's stream stays open here, since CloseInput defaults to false.
            using (XmlReader reader = XmlReader.Create(xml))
            {
                return Transform(reader, xsltPath, parameters);
            }
        }

        public static string XslTransformToString(string xmlPath, string xsltPath, Dictionary<string, object> parameters)
        {
            // CloseInput lets disposing the reader also close the file opened here.
            using (XmlReader reader = XmlReader.Create(File.OpenRead(xmlPath), new XmlReaderSettings { CloseInput = true }))
            {
                return Transform(reader, xsltPath, parameters);
            }
        }

        private static string Transform(XmlReader reader, string xsltPath, Dictionary<string, object> parameters)
        {
            var transform = new XslCompiledTransform();
            // a full path, so that the stylesheet's document() and xsl:import find the files beside it
            transform.Load(Path.GetFullPath(xsltPath.Replace('\\', '/')), new XsltSettings(true, false), new XmlUrlResolver());
            var arguments = new XsltArgumentList();
            if (parameters != null)
            {
                foreach (var pair in parameters)
                {
                    // Parameters go into the empty namespace; a null value is passed as an empty
                    // string.
                    arguments.AddParam(pair.Key, "", pair.Value ?? "");
                }
            }
            using (var writer = new StringWriter())
            {
                transform.Transform(reader, arguments, writer);
                return writer.ToString();
            }
        }

        public static object XPathEvalute(Stream xml, string xpath)
        {
            // Evaluate returns a number, string, boolean or node iterator, as the expression
            // yields.
            return new XPathDocument(xml).CreateNavigator().Evaluate(xpath);
        }
    }
}
