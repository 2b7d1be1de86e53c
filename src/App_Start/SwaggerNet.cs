/*
 * Hooks the Swagger.Net documentation pipeline into Web API in two phases. PreStart adds a route
 * under api/docs/{controller} whose defaults carry swagger = true. PostStart adds the Swagger
 * action filter and replaces the documentation provider with one that reads the project's XML
 * comments file from the bin folder. PostStart resolves that path through HttpContext.Current, so
 * it can only run while a request context exists.
 */
namespace syvitia.App_Start
{
    using System;
    using System.IO;
    using System.Web;
    using System.Web.Http;
    using System.Web.Http.Description;
    using System.Web.Routing;
    using Swagger.Net;
    using Swagger.Net.UI;


    public static class SwaggerNet
    {
        public static void PreStart()
        {
            RouteTable.Routes.MapHttpRoute(
                name: "SwaggerApi",
                routeTemplate: "api/docs/{controller}",
                defaults: new { swagger = true }
            );
        }

        public static void PostStart()
        {
            var config = GlobalConfiguration.Configuration;

            // Register filter
            config.Filters.Add(new SwaggerActionFilter());

            // Register documentation service, it is mandatory
            // This line must be added after all routes registration
            try
            {
                // If building the provider throws FileNotFoundException, the catch turns it into a
                // plain Exception that says how to enable the XML documentation file; other
                // exceptions pass through unchanged.
                config.Services.Replace(typeof(IDocumentationProvider), new XmlCommentDocumentationProvider(HttpContext.Current.Server.MapPath("~/bin/syvitia.XML")));
            }
            catch (FileNotFoundException)
            {
                throw new Exception("Please enable \"XML documentation file\" in project properties with default (bin\\syvitia.XML) value or edit value in App_Start\\SwaggerNet.cs");
            }
        }
    }
}
