/*
 * Turns on Swashbuckle for the global Web API configuration with a single v1 API version and this
 * assembly's XML comments, and enables the default Swagger UI.
 */
namespace syvitia
{
    using System.Web.Http;
    using Swashbuckle.Application;
    using System.Reflection;
    using System;

    public class SwaggerConfig
    {
        public static void Register()
        {
            var thisAssembly = typeof(SwaggerConfig).Assembly;

            GlobalConfiguration.Configuration
                .EnableSwagger(c =>
                {
                    c.SingleApiVersion("v1", "syvitia");
                    c.IncludeXmlComments(GetXmlCommentsPath(thisAssembly.GetName().Name));
                })
                .EnableSwaggerUi(c =>
                {
                });
        }

        protected static string GetXmlCommentsPath(string name)
        {
            // For an assembly named syvitia, this gives BaseDirectory followed by bin\syvitia.XML.
            // The file's existence is not checked here.
            return string.Format(@"{0}\bin\{1}.XML", AppDomain.CurrentDomain.BaseDirectory, name);
        }
    }
}
