/*
 * Configures Web API so that it answers only in compact JSON and accepts JSON Patch bodies. It
 * also enables attribute routes and adds a conventional api/{controller}/{id} route.
 */
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

namespace ePracownik
{
	public static class WebApiConfig
	{
		public static void Register(HttpConfiguration config)
		{
			// With no supported media types left, the XML formatter can't match any Accept or
			// Content-Type header, so content negotiation falls back to the JSON formatter.
			config.Formatters.XmlFormatter.SupportedMediaTypes.Clear();

			config.Formatters.JsonFormatter.SerializerSettings.Formatting = Newtonsoft.Json.Formatting.None;
			// This lets the JSON formatter read request bodies sent as application/json-patch+json
			// as well as plain JSON.
			config.Formatters.JsonFormatter.SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/json-patch+json"));
			// Web API routes
			config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute(
				name: "DefaultApi",
				routeTemplate: "api/{controller}/{id}",
				defaults: new { id = RouteParameter.Optional }
			);
		}
	}
}
