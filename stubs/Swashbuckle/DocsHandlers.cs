// Part of the Swashbuckle replacement (written from its callers; Swashbuckle is not served here):
// the route handlers answering swagger/docs/{apiVersion} (JSON) and swagger (HTML).
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Swashbuckle.Application
{
    internal class DocumentHandler : HttpMessageHandler
    {
        private readonly DocumentBuilder builder;

        public DocumentHandler(DocumentBuilder builder)
        {
            this.builder = builder;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            IHttpRouteData routeData = request.GetRouteData();
            object version = null;
            if (routeData != null)
                routeData.Values.TryGetValue("apiVersion", out version);
            JObject doc = builder.Build(request, version as string);

            HttpResponseMessage response;
            if (doc == null)
            {
                response = request.CreateResponse(HttpStatusCode.NotFound);
                response.Content = new StringContent("Unknown API version", Encoding.UTF8, "text/plain");
            }
            else
            {
                response = request.CreateResponse(HttpStatusCode.OK);
                response.Content = new StringContent(doc.ToString(Formatting.Indented), Encoding.UTF8, "application/json");
            }
            return Task.FromResult(response);
        }
    }

    /// <summary>
    /// Serves a plain HTML table of the operations, rebuilt from the JSON document on each request,
    /// unlike Swashbuckle, whose swagger route redirects to the interactive swagger-ui page and its
    /// bundled assets.
    /// </summary>
    internal class PageHandler : HttpMessageHandler
    {
        private readonly DocumentBuilder builder;

        public PageHandler(DocumentBuilder builder)
        {
            this.builder = builder;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            JObject doc = builder.Build(request, builder.ApiVersion);
            string root = DocumentBuilder.VirtualPathRoot(request).TrimEnd('/');
            string docsUrl = root + "/swagger/docs/" + builder.ApiVersion;
            string title = (string)doc["info"]["title"] + " " + builder.ApiVersion;

            var html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<title>").Append(Enc(title)).Append("</title>\n");
            html.Append("<style>body{font-family:sans-serif;margin:1em}table{border-collapse:collapse}td,th{border:1px solid #ccc;padding:4px 8px;text-align:left;vertical-align:top}.m{font-weight:bold;text-transform:uppercase}</style>\n");
            html.Append("</head>\n<body>\n<h1>").Append(Enc(title)).Append("</h1>\n");
            html.Append("<p><a href=\"").Append(Enc(docsUrl)).Append("\">").Append(Enc(docsUrl)).Append("</a></p>\n");
            html.Append("<table>\n<tr><th>Method</th><th>Path</th><th>Summary</th><th>Parameters</th></tr>\n");
            foreach (JProperty path in ((JObject)doc["paths"]).Properties())
            {
                foreach (JProperty op in ((JObject)path.Value).Properties())
                {
                    string summary = (string)op.Value["summary"] ?? "";
                    var parameters = ((JArray)op.Value["parameters"]).Select(p =>
                        (string)p["name"] + " (" + (string)p["in"] + ((bool)p["required"] ? ", required" : "") + ")");
                    html.Append("<tr class=\"operation\"><td class=\"m\">").Append(Enc(op.Name))
                        .Append("</td><td>").Append(Enc(path.Name))
                        .Append("</td><td>").Append(Enc(summary).Replace("\n", "<br>"))
                        .Append("</td><td>").Append(Enc(string.Join(", ", parameters)))
                        .Append("</td></tr>\n");
                }
            }
            html.Append("</table>\n</body>\n</html>\n");

            HttpResponseMessage response = request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StringContent(html.ToString(), Encoding.UTF8, "text/html");
            return Task.FromResult(response);
        }

        private static string Enc(string s)
        {
            return WebUtility.HtmlEncode(s ?? "");
        }
    }
}
