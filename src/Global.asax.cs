/*
 * On startup the app registers Swagger and runs the SwaggerNet pre-start hook, then configures Web
 * API through WebApiConfig.Register and runs the post-start hook, and finally loads log4net
 * settings from XML configuration.
 */
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.Http;
namespace syvitia
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            SwaggerConfig.Register();
            App_Start.SwaggerNet.PreStart();
            GlobalConfiguration.Configure(WebApiConfig.Register);
            App_Start.SwaggerNet.PostStart();

            log4net.Config.XmlConfigurator.Configure();
        }
    }
}
