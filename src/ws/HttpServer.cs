/*
 * Serves a local web interface over HttpListener. Main sets the working folder to the program
 * folder, finds the plugins, starts listening, prints the start page's text and then handles
 * requests one at a time on its own thread. Handle splits the path into a kind and a name and
 * sends it to a page whose markers are filled by ITagHelper plugins, to a plain file, to an
 * HttpAction plugin, or to the last exported file. The only state kept between requests is the
 * path of the latest export.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws.view.tag;

namespace jp.co.belnoria.ws
{
    // GET /{m}/html/{page}: htdocs/{page}.html with each <!--#Name--> replaced by the tag helper Name
    // GET /{m}/html/{path.ext}: the file htdocs/{path.ext}
    // GET|POST /{m}/action/{Name}: the action Name
    // GET /{m}/download: the file of the last export action
    public class HttpServer
    {
        /// <summary>
        /// Group 1 is the helper name; \w+ admits letters, digits and underscore only.
        /// </summary>
        private static readonly Regex Marker = new Regex(@"<!--#(\w+)-->");
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Null until the first export, so the download route answers 404 before then.
        /// </summary>
        private string _download;

        public HttpServer(int port)
        {
            // HttpListener needs the trailing slash on a prefix; only localhost requests are
            // accepted.
            _listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
        }

        public static void Main(string[] args)
        {
            // htdocs is a relative path in Handle, so the working folder must be the program
            // folder before any request.
            Environment.CurrentDirectory = Util.Application.GetProgramDirectory();
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var server = new HttpServer(port);
            server.Start();
            // GetInstance(null) picks the start page named Default, or the only one found.
            Console.WriteLine(PluginManager<IStartPage>.GetInstance(null).StartPage(port));
            server.Run();
        }

        public void Start()
        {
            // Each registry is filled once here, so the reflection scan does not happen on the
            // first request.
            PluginManager<HttpAction>.FindPlugins(false);
            PluginManager<ITagHelper>.FindPlugins(false);
            PluginManager<IStartPage>.FindPlugins(false);
            _listener.Start();
        }

        public void Run()
        {
            // GetContext blocks until a request comes; once the listener is stopped or closed it
            // throws and the loop ends. A slow handler holds back the next request.
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    break;
                }
                Handle(context);
            }
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                // The limit of 4 keeps further slashes in the name: /m/html/css/a.css gives "",
                // "m", "html", "css/a.css". The first segment after the leading slash is not used.
                string[] path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Split(new[] { '/' }, 4);
                string kind = path.Length > 2 ? path[2] : "";
                string name = path.Length > 3 ? path[3] : "";
                var request = new RequestParser(context.Request);
                // A name that resolves outside htdocs, such as ../conf/master.xml, gets 404;
                // backslashes are turned into slashes first. An empty name resolves to htdocs
                // itself, which lacks the trailing separator, so /m/html/ is 404 too. A name
                // without extension is a page, any other html name a plain file.
                if (kind == "html" && !Path.GetFullPath(Path.Combine("htdocs", name.Replace('\\', '/'))).StartsWith(Path.GetFullPath("htdocs") + Path.DirectorySeparatorChar))
                    response.StatusCode = 404;
                else if (kind == "html" && Path.GetExtension(name) == "")
                    SendPage(Path.Combine("htdocs", name + ".html"), request, response);
                else if (kind == "html")
                    SendFile(Path.Combine("htdocs", name), null, response);
                else if (kind == "action")
                    Proceed(name, request, context.User, response);
                else if (kind == "download" && _download != null)
                    SendFile(_download, request.GetParameter("name") ?? Path.GetFileName(_download), response);
                else
                    response.StatusCode = 404;
            }
            catch (Exception e)
            {
                // Setting the status throws once the body has started, so that failure is
                // swallowed and the response is still closed.
                Console.Error.WriteLine(e);
                try
                {
                    response.StatusCode = 500;
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // Closing sends the answer in every case, including a 404 or 500 with no body.
                response.Close();
            }
        }

        private void SendPage(string file, RequestParser request, HttpListenerResponse response)
        {
            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            // An unknown helper name leaves the marker in the page as it was; Convert.ToString
            // turns a null result into an empty string. Each marker gets a new helper instance.
            string html = Marker.Replace(File.ReadAllText(file), m =>
            {
                ITagHelper helper = PluginManager<ITagHelper>.GetInstance(m.Groups[1].Value);
                return helper == null ? m.Value : Convert.ToString(helper.Process(request));
            });
            byte[] body = Encoding.UTF8.GetBytes(html);
            response.ContentType = "text/html; charset=utf-8";
            response.OutputStream.Write(body, 0, body.Length);
        }

        private static void SendFile(string file, string attachment, HttpListenerResponse response)
        {
            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            // Files under htdocs get a type from their extension; a download gets a generic type
            // and a filename* header whose name is percent-encoded UTF-8, so non-ASCII names
            // survive.
            response.ContentType = attachment == null ? MimeMapping.GetMimeMapping(file) : "application/octet-stream";
            if (attachment != null)
                response.AddHeader("Content-Disposition", "attachment; filename*=UTF-8''" + Uri.EscapeDataString(attachment));
            using (Stream stream = File.OpenRead(file))
            {
                stream.CopyTo(response.OutputStream);
            }
        }

        private void Proceed(string name, RequestParser request, System.Security.Principal.IPrincipal user, HttpListenerResponse response)
        {
            // A new instance per request, so no action keeps state between calls.
            HttpAction action = PluginManager<HttpAction>.GetInstance(name);
            if (action == null)
            {
                response.StatusCode = 404;
                return;
            }
            action.Proceed(request, user, response);
            var export = action as IExportAction;
            // The path is kept only if Proceed returned without throwing; an export whose FileName
            // is null leaves the earlier download in place.
            if (export != null && export.FileName != null)
                _download = export.FileName;
        }
    }
}
