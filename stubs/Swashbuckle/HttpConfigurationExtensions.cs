// Replacement of Swashbuckle's start-up API (Swashbuckle.Application), written from its caller
// SwaggerConfig.Register; Swashbuckle itself is not served here. EnableSwagger maps the route
// swagger/docs/{apiVersion} (Swagger 2.0 JSON built from Web API's ApiExplorer) and EnableSwaggerUi
// maps swagger (a plain HTML page listing the operations of that JSON).
using System;
using System.Web.Http;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        public const string DocsRouteTemplate = "swagger/docs/{apiVersion}";

        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure)
        {
            var docsConfig = new SwaggerDocsConfig();
            if (configure != null)
                configure(docsConfig);

            var generator = new SwaggerGenerator(httpConfig, docsConfig);
            httpConfig.Routes.MapHttpRoute(
                name: "swagger_docs",
                routeTemplate: DocsRouteTemplate,
                defaults: null,
                constraints: null,
                handler: new SwaggerDocsHandler(generator));

            return new SwaggerEnabledConfiguration(httpConfig, generator);
        }
    }

    /// <summary>What EnableSwagger returns: the place to switch the HTML page on.</summary>
    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration httpConfig;
        private readonly SwaggerGenerator generator;

        internal SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerGenerator generator)
        {
            this.httpConfig = httpConfig;
            this.generator = generator;
        }

        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure)
        {
            var uiConfig = new SwaggerUiConfig();
            if (configure != null)
                configure(uiConfig);

            httpConfig.Routes.MapHttpRoute(
                name: "swagger_ui",
                routeTemplate: "swagger",
                defaults: null,
                constraints: null,
                handler: new SwaggerUiHandler(generator));
        }
    }

    /// <summary>Settings of the Swagger document.</summary>
    public class SwaggerDocsConfig
    {
        internal string ApiVersion { get; private set; }
        internal string Title { get; private set; }
        internal System.Collections.Generic.List<string> XmlCommentsPaths { get; private set; }

        public SwaggerDocsConfig()
        {
            ApiVersion = "v1";
            Title = "API";
            XmlCommentsPaths = new System.Collections.Generic.List<string>();
        }

        public void SingleApiVersion(string version, string title)
        {
            ApiVersion = version;
            Title = title;
        }

        public void IncludeXmlComments(string filePath)
        {
            XmlCommentsPaths.Add(filePath);
        }
    }

    /// <summary>Settings of the HTML page (none are used by the callers).</summary>
    public class SwaggerUiConfig
    {
    }
}
