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
            // Web API routes and filters are registered before log4net is configured, so log calls
            // made during registration happen before configuration.
            GlobalConfiguration.Configure(WebApiConfig.Register);

            log4net.Config.XmlConfigurator.Configure();
        }
    }
}
