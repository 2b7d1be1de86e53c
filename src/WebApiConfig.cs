/*
 * Registers the timing filter and the controller/action route, then sets up output formats. The
 * XML formatter's media types are cleared so responses default to JSON. A datatype query value of
 * json or xml maps a request to the matching formatter.
 */
namespace syvitia
{
    using Controllers;
    using Models.ResultModel;
    using Newtonsoft.Json.Serialization;
    using System.Net.Http.Formatting;
    using System.Web.Http;

    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API routes
            config.Filters.Add(new Filters.TimingActionFilter());

            // Routes by action name, for example api/Address/GetAddress, with id optional.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            //移除 Xml 输出
            GlobalConfiguration.Configuration.Formatters.XmlFormatter.SupportedMediaTypes.Clear();

            ////强制返回Json（匹配URL:(.json）
            GlobalConfiguration.Configuration.Formatters.JsonFormatter.MediaTypeMappings
                               .Add(new QueryStringMapping("datatype", "json", "application/json"));

            // add json and xml formatter
            GlobalConfiguration.Configuration.Formatters.XmlFormatter.MediaTypeMappings
                               .Add(new QueryStringMapping("datatype", "xml", "application/xml"));
        }

    }
}
