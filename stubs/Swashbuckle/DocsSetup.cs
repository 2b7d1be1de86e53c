// Replacement of Swashbuckle's start-up API (Swashbuckle.Application), written from its caller
// SwaggerConfig.Register; Swashbuckle itself is not served here. EnableSwagger maps the route
// swagger/docs/{apiVersion} (Swagger 2.0 JSON built from Web API's ApiExplorer) and EnableSwaggerUi
// maps swagger (a plain HTML page listing the operations of that JSON).
using System;
using System.Web.Http;

namespace Swashbuckle.Application
{
    public static class DocsSetup
    {
        public static DocsPageSetup EnableSwagger(this HttpConfiguration httpConfig, Action<DocsOptions> configure)
        {
            var options = new DocsOptions();
            if (configure != null)
                configure(options);

            var builder = new DocumentBuilder(httpConfig, options);
            httpConfig.Routes.MapHttpRoute(
                name: "api_docs_json",
                routeTemplate: "swagger/docs/{apiVersion}",
                defaults: null,
                constraints: null,
                handler: new DocumentHandler(builder));

            return new DocsPageSetup(httpConfig, builder);
        }
    }

    /// <summary>What EnableSwagger returns: the place to switch the HTML page on.</summary>
    public class DocsPageSetup
    {
        private readonly HttpConfiguration httpConfig;
        private readonly DocumentBuilder builder;

        internal DocsPageSetup(HttpConfiguration httpConfig, DocumentBuilder builder)
        {
            this.httpConfig = httpConfig;
            this.builder = builder;
        }

        public void EnableSwaggerUi(Action<PageOptions> configure)
        {
            var pageOptions = new PageOptions();
            if (configure != null)
                configure(pageOptions);

            httpConfig.Routes.MapHttpRoute(
                name: "api_docs_page",
                routeTemplate: "swagger",
                defaults: null,
                constraints: null,
                handler: new PageHandler(builder));
        }
    }

    /// <summary>Settings of the Swagger document.</summary>
    public class DocsOptions
    {
        internal string ApiVersion { get; private set; }
        internal string Title { get; private set; }
        internal System.Collections.Generic.List<string> CommentFiles { get; private set; }

        public DocsOptions()
        {
            ApiVersion = "v1";
            Title = "API";
            CommentFiles = new System.Collections.Generic.List<string>();
        }

        public void SingleApiVersion(string version, string title)
        {
            ApiVersion = version;
            Title = title;
        }

        public void IncludeXmlComments(string filePath)
        {
            CommentFiles.Add(filePath);
        }
    }

    /// <summary>Settings of the HTML page (none are used by the callers).</summary>
    public class PageOptions
    {
    }
}
