/*
 * Registers Swagger document generation and the Swagger UI on the global Web API configuration. It
 * publishes a single document version labelled "v2" and draws its descriptions from an XML
 * documentation file.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Xml.XPath;
using Swashbuckle.Application;

namespace ePracownik
{
    public class SwaggerConfig
    {
        public static void Register()
        {
            var thisAssembly = typeof(SwaggerConfig).Assembly;

            GlobalConfiguration.Configuration
                .EnableSwagger(c =>
                    {
                        c.SingleApiVersion("v2", "ePracownik_out");
                        c.IncludeXmlComments(GetXmlCommentsPath());
                    })
                .EnableSwaggerUi();
        }

        protected static string GetXmlCommentsPath()
        {
            // The path is built from the application's base directory, so the XML documentation
            // file must be deployed into its bin folder under exactly this name.
            return string.Format(@"{0}\bin\ePracownik_out.xml", System.AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
