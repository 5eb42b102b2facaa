/*
 * Runs device XML through the Diff.xsl or unique.xslt stylesheet from the xslt folder and returns
 * the output in a MemoryStream. Both methods load the stylesheet with document() and script
 * enabled. Resolver opens included stylesheet files by their decoded path. During the transform,
 * DocResolver maps module: URIs to the entry assembly's folder and conf: URIs to its conf
 * subfolder.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Reflection;

namespace jp.co.belnoria.ios.diff
{
    public class DiffManager
    {
        private class Resolver : XmlUrlResolver
        {
            public override System.Net.ICredentials Credentials
            {
                // Assigned credentials are ignored, since entities are read from local files.
                set { }
            }

            public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
            {
                // The URI path is URL-decoded so that names escaped in the URI, such as those with
                // spaces, open as real files.
                string path = System.Web.HttpUtility.UrlDecode(absoluteUri.AbsolutePath);
                return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
        }
        public static MemoryStream Compare(Stream xmlfile)
        {

            MemoryStream ms = new MemoryStream();
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.ConformanceLevel = System.Xml.ConformanceLevel.Auto;
            XmlWriter wrt = XmlWriter.Create(ms, ws);

            // The arguments enable the document() function and embedded script blocks, in that
            // order.
            var settings = new XsltSettings(true, true);
            var transform = new XslCompiledTransform();
            transform.Load(@".\xslt\Diff.xsl", settings, new Resolver());
            // With default settings the reader leaves the caller's stream open when disposed. The
            // returned stream is not rewound here, so ExportOneAction sets Position to 0 before
            // reading.
            using (XmlReader reader = XmlReader.Create(xmlfile))
            {
                transform.Transform(reader, null, wrt, new DocResolver());
                return ms;
            }
       }

        /// <summary>
        /// Same pipeline as Compare, using unique.xslt instead.
        /// </summary>
        public static MemoryStream Unique(Stream xmlfile)
        {

            MemoryStream ms = new MemoryStream();
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.ConformanceLevel = System.Xml.ConformanceLevel.Auto;
            XmlWriter wrt = XmlWriter.Create(ms, ws);

            var settings = new XsltSettings(true, true);
            var transform = new XslCompiledTransform();
            transform.Load(@".\xslt\unique.xslt", settings, new Resolver());
            using (XmlReader reader = XmlReader.Create(xmlfile))
            {
                transform.Transform(reader, null, wrt, new DocResolver());
                return ms;
            }


        }
        private class DocResolver : XmlResolver
        {
            public override System.Net.ICredentials Credentials
            {
                set { }
            }

            public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
            {
                
                Assembly asm = Assembly.GetEntryAssembly();
                string asmloc = asm.Location;
                string dir = Path.GetDirectoryName(asmloc);
                // OriginalString keeps the prefix as written, so the tests below see it; for
                // example "conf:x.xml" opens x.xml in the conf folder beside the entry assembly.
                string name = absoluteUri.OriginalString;
                string ext = Path.GetExtension(name);

                string path = "";
                if(name.StartsWith("module:")){
                	name = name.Replace("module:", "");
                    path = Path.Combine(dir, name);
                }else if(name.StartsWith("conf:")){
                	name = name.Replace("conf:", "");
                    path = Path.Combine(Path.Combine(dir, "conf") , name);
                }
                else
                {
                    // Any other URI is treated as a URL-encoded file path.
                    path =  System.Web.HttpUtility.UrlDecode(name);
                }
                return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
        }
    }

}
