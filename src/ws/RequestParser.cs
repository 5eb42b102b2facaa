/*
 * Collects the parameters of an HttpListener request as decoded key-value pairs, in the order they
 * appear, keeping repeated keys.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace jp.co.belnoria.ws
{
    public class RequestParser
    {
        private readonly List<KeyValuePair<string, string>> _parameter = new List<KeyValuePair<string, string>>();

        // the query string, then the url-encoded form body
        public RequestParser(HttpListenerRequest request)
        {
            Parse(request.Url.Query.TrimStart('?'));
            if (request.HasEntityBody)
            {
                // The body is read as UTF-8 whatever the request's content type says.
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    Parse(reader.ReadToEnd());
                }
            }
        }

        private void Parse(string text)
        {
            foreach (string pair in text.Split('&').Where(n => n.Length > 0))
            {
                int eq = pair.IndexOf('=');
                // A piece without = is a key with an empty value; only the first = splits, so
                // "a=b=c" gives key a and value b=c.
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                _parameter.Add(new KeyValuePair<string, string>(
                    HttpUtility.UrlDecode(key, Encoding.UTF8), HttpUtility.UrlDecode(value, Encoding.UTF8)));
            }
        }

        public IEnumerable<KeyValuePair<string, string>> Parameter
        {
            get { return _parameter; }
        }

        public string GetParameter(string name)
        {
            // The first value wins, so a query parameter beats a body one of the same name; null
            // when absent.
            return _parameter.Where(n => n.Key == name).Select(n => n.Value).FirstOrDefault();
        }
    }
}
