/*
 * Tests three parts of the web layer without starting the separate program. The first test runs an
 * HttpServer inside the test process on a free port. It fetches pages through Request and checks
 * the home page markup and the 404 answers. The second test puts a real HttpListener in front of
 * RequestParser. The third checks which module PluginManager returns for a given name. The
 * assembly attribute runs the tests one after another, so the process-wide working directory set
 * here never changes under another test.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using jp.co.belnoria.impl.ios;
using jp.co.belnoria.impl.ios.master;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace devTANC.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// Answers the body and OK, or null and the status of an HTTP error response. The out
        /// parameter is set before the download so the success path also assigns it.
        /// </summary>
        private static string Request(int port, string path, out HttpStatusCode status)
        {
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    status = HttpStatusCode.OK;
                    return client.DownloadString(string.Format("http://localhost:{0}/Default/{1}", port, path));
                }
            }
            catch (WebException e)
            {
                status = ((HttpWebResponse)e.Response).StatusCode;
                return null;
            }
        }

        [Fact]
        public void Server_ServesTheHomePageWithItsHelpers_AndNothingForAnUnknownModule()
        {
            // Relative paths, such as the one given to GetFullPath below, resolve against the
            // working directory. This points it at the program directory.
            Environment.CurrentDirectory = Util.Application.GetProgramDirectory();
            int port = TestProgram.FreePort();
            var server = new HttpServer(port);
            server.Start();
            // Start comes first and Run blocks, so Run gets a background thread. That leaves the
            // test thread free to send requests, and the thread cannot keep the process alive.
            new Thread(server.Run) { IsBackground = true }.Start();
            try
            {
                HttpStatusCode status;
                string home = Request(port, "html/home", out status);
                // No text starting with <!--# may be left in the page.
                Assert.DoesNotContain("<!--#", home);
                // Splitting on the marker gives one more piece than there are matches, so 3 pieces
                // mean exactly 2 disabled elements.
                Assert.Equal(2, home.Split(new[] { "disabled>" }, StringSplitOptions.None).Length - 1);
                Assert.Contains("取得済みデバイス: 0 台", home);
                Assert.Contains("<tr><th>登録可能台数</th><td>-1</td></tr>", home);

                Request(port, "action/NoSuchAction", out status);
                Assert.Equal(HttpStatusCode.NotFound, status);
                Request(port, "html/nosuchpage", out status);
                Assert.Equal(HttpStatusCode.NotFound, status);
                // A full path to a file that exists, escaped into one segment, must still be
                // refused.
                Request(port, "html/" + Uri.EscapeDataString(System.IO.Path.GetFullPath(@"xslt/Diff.xsl")), out status);
                Assert.Equal(HttpStatusCode.NotFound, status);
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                server.Stop();
            }
        }

        [Fact]
        public async Task RequestParser_ReadsTheQueryThenTheFormBody_InOrder()
        {
            int port = TestProgram.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
            // GetContext blocks until a request arrives, so it waits on a task before the client
            // sends. The parser is built before Close so the body is read while the request is
            // still open.
            var parsed = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                var parser = new RequestParser(context.Request);
                context.Response.Close();
                return parser;
            });
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                // The query and the body both carry b. The body has + and %2F to decode, and a
                // bare d with no equals sign.
                client.UploadString(string.Format("http://localhost:{0}/x?a=1&b=%E3%81%82", port), "b=2&c=x+y%2Fz&d");
            }
            RequestParser request = await parsed;
            listener.Stop();

            // Query parameters come before body parameters, duplicate keys are kept in order, and
            // a key without a value reads as an empty string.
            Assert.Equal(new[] { "a=1", "b=あ", "b=2", "c=x y/z", "d=" }, request.Parameter.Select(n => n.Key + "=" + n.Value));
            // With two b entries, the first one, from the query, wins.
            Assert.Equal("あ", request.GetParameter("b"));
            Assert.Null(request.GetParameter("e"));
        }

        [Fact]
        public void PluginManager_GivesTheDefaultModule_ElseTheOnlyOne_ElseTheNamedOne()
        {
            Assert.IsType<DefaultMasterManagerFactory>(PluginManager<MasterManagerFactory>.GetInstance(null));
            Assert.IsType<StartPage>(PluginManager<IStartPage>.GetInstance(null));
            Assert.Null(PluginManager<HttpAction>.GetInstance(null));
            Assert.IsType<DeleteAllAction>(PluginManager<HttpAction>.GetInstance("DeleteAll"));
            Assert.Null(PluginManager<HttpAction>.GetInstance("NoSuchAction"));
            // IPlugin has one unnamed and one named module below, and the name picks the named
            // one.
            Assert.IsType<NamedPlugin>(PluginManager<IPlugin>.GetInstance("Named"));
        }

        public interface IPlugin { }
        [Module] public class UnnamedPlugin : IPlugin { }
        [Module(Name = "Named")] public class NamedPlugin : IPlugin { }
    }
}
