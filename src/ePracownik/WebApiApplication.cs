/*
 * At ASP.NET startup, sets up Swagger, then Web API routes and formatters, then loads helper
 * configuration, and finally starts logging rooted at the site's physical folder.
 */
using System.Web;
using System.Web.Http;

namespace ePracownik
{
	public class WebApiApplication : System.Web.HttpApplication
	{
		protected void Application_Start()
		{
			SwaggerConfig.Register();
			GlobalConfiguration.Configure(WebApiConfig.Register);
			ePracownik_out.Helpers.WebAPIConfig.Load();

		   ePracownik_out.Logging.CustomLogging.Initialize(Server.MapPath("~"));

		}
	}
}
